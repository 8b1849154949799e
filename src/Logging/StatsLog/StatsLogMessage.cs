/*
 * Base for stats log entries: the constructor records the current UTC time, and Stamp renders it
 * as year-month-day hour:minute:second text ending in UTC.
 */
using System;

namespace Belrabex.Utilities.Logging.StatsLog
{
    public abstract class StatsLogMessage
    {
        private DateTime _timestampUtc;

        protected StatsLogMessage()
        {
            _timestampUtc = DateTime.UtcNow;
        }

        public string Stamp
        {
            get { return _timestampUtc.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss UTC"); }
        }

        public string Event { get; set; }

        public string AgentId { get; set; }
    }
}
