/*
 * Splits a duration in seconds into two forms for the SMIL and NCC writers: clock parts (hours,
 * minutes, seconds, milliseconds) and total whole seconds plus milliseconds.
 */
using System;

namespace DaisyGenerator
{
    class Time
    {
        public int milli_seconds;
        public int seconds;
        public int minutes;
        public int hours;

        public int milli_seconds2;
        public int seconds2;

        public Time() { }

        /// <summary>
        /// setTimefromDouble must run first, because setSecondsTimefromDouble reads
        /// this.milli_seconds.
        /// </summary>
        public Time(Double duration)
        {
            this.setTimefromDouble(duration);
            this.setSecondsTimefromDouble(duration);
        }

        public Time(int milli_seconds, int seconds, int minutes, int hours)
        {
            this.milli_seconds = milli_seconds;
            this.seconds = seconds;
            this.minutes = minutes;
            this.hours = hours;
        }

        /// <summary>
        /// Truncates to whole milliseconds, then peels off each unit with integer division; e.g.
        /// 3725.5 gives 500 ms, 5 s, 2 min, 1 h. duration*1000 must fit in an int.
        /// </summary>
        private void setTimefromDouble(Double duration)
        {
            int current;
            current = (int)(duration * 1000);
            this.milli_seconds = current % 1000;

            duration = (current - this.milli_seconds) / 1000;
            current = (int)duration;
            this.seconds = current % 60;

            duration = (current - this.seconds) / 60;
            current = (int)duration;
            this.minutes = current % 60;

            duration = (current - this.minutes) / 60;
            current = (int)duration;
            this.hours = current;
        }

        /// <summary>
        /// Keeps the seconds unsplit, so 3725.5 gives seconds2 3725 and milli_seconds2 500.
        /// </summary>
        private void setSecondsTimefromDouble(Double duration)
        {
            int current;
            current = (int)(duration * 1000);
            this.milli_seconds2 = current % 1000;

            duration = (current - this.milli_seconds) / 1000;
            current = (int)duration;
            this.seconds2 = current;
        }
    }
}
