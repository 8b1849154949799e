namespace Belrabex.Utilities
{
    using System;
    using System.Threading;

    using log4net;

    /// <summary>
    /// Holds a value that it reads again every period once it is started. The first read comes at
    /// Start with runOnInit, else after the initial due time; a read that throws is logged and
    /// keeps the value read before.
    /// </summary>
    public abstract class ValueMonitor<T>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ValueMonitor<T>));

        private readonly object valueLock = new object();

        private readonly TimeSpan period;

        private readonly TimeSpan initialDueTime;

        private readonly bool runOnInit;

        private Timer timer;

        private bool hasValue;

        private T value;

        protected ValueMonitor(TimeSpan period, TimeSpan initialDueTime)
        {
            this.period = period;
            this.initialDueTime = initialDueTime;
        }

        protected ValueMonitor(TimeSpan period, bool runOnInit)
            : this(period, period)
        {
            this.runOnInit = runOnInit;
        }

        protected abstract T ReadValue();

        public void Start()
        {
            if (this.runOnInit)
            {
                this.Read();
            }

            this.timer = new Timer(state => this.Read(), null, this.initialDueTime, this.period);
        }

        public bool HasValue()
        {
            lock (this.valueLock)
            {
                return this.hasValue;
            }
        }

        /// <summary>
        /// Throws NoValueYet until the first read has succeeded.
        /// </summary>
        public T CurrentValue()
        {
            lock (this.valueLock)
            {
                if (!this.hasValue)
                {
                    throw new NoValueYet(this.GetType().Name + " has not read its value yet");
                }

                return this.value;
            }
        }

        private void Read()
        {
            try
            {
                var read = this.ReadValue();
                lock (this.valueLock)
                {
                    this.value = read;
                    this.hasValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Reading the monitored value failed", ex);
            }
        }
    }
}
