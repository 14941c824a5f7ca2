/*
 * Pairs a value with the local time it was last assigned.
 */
namespace MilaDor.TwitterRollup.WebParts.TwitterRollup
{
    using System;

    internal class CachedData<T>
    {
        public DateTime Time { get; private set; }
        T data;

        public T Data
        {
            get
            {
                return this.data;
            }
            set
            {
                // Every assignment, even of null, restarts the age that readers measure.
                this.Time = DateTime.Now;
                this.data = value;
            }
        }
    }
}
