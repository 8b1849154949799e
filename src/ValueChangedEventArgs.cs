/*
 * Generic payload that pairs a change kind with a value of type T. Both are plain mutable
 * properties with no validation, so callers fill them in after construction.
 */
namespace Belrabex.Utilities
{
    using System;
    using System.Runtime.CompilerServices;

    public class ValueChangedEventArgs<T>
    {
        private ValueChangedType type;
        /// <summary>
        /// Holds default(T), which is null for reference types, until Value is assigned.
        /// </summary>
        private T value;

        public ValueChangedType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.type;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.type = value;
            }
        }

        public T Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Leaves Type at the enum's zero value and Value at default(T) until the caller sets them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueChangedEventArgs()
        {
        }
    }
}
