/*
 * Holds a named time span: a name, a begin time and an end time, exposed through read-write
 * properties, with a ToString that prints all three inside brackets.
 */
using System;

namespace NinjaTrader.Indicator
{
    public class CustomSessionSplit
    {
        private string name;
        private DateTime begin;
        private DateTime end;

        public CustomSessionSplit()
        {
        }

        /// <summary>
        /// Stores the arguments as given. The parameterless constructor leaves the name null and
        /// both times at DateTime.MinValue.
        /// </summary>
        public CustomSessionSplit(string name, DateTime begin, DateTime end)
        {
            this.name = name;
            this.begin = begin;
            this.end = end;
        }

        public override string ToString()
        {
            return string.Format("[{0} {1} {2}]", this.Name, this.Begin, this.End);
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public DateTime Begin
        {
            get
            {
                return this.begin;
            }
            set
            {
                this.begin = value;
            }
        }

        public DateTime End
        {
            get
            {
                return this.end;
            }
            set
            {
                this.end = value;
            }
        }
    }
}
