/*
 * Turns a duration such as "30s", "5m" or "2h" into a TimeSpan, returning zero for null or empty
 * input and 30 seconds when the number cannot be parsed.
 */
using System;

namespace Petabridge.Cmd.Remote.Actors
{
    internal static class TranslateTime
    {
        public static TimeSpan Translate(string time)
        {
            if (string.IsNullOrEmpty(time))
            {
                return TimeSpan.Zero;
            }

            var timeType = "";
            var timeVal = 0;
            // For example, "5m" splits into "5" and "", giving the number 5 and the suffix "m".
            // Input with no unit, such as "10", leaves an empty suffix.
            var timeSplit = time.Split(new[] { 's', 'm', 'h' });
            try
            {
                timeVal = Math.Abs(Convert.ToInt32(timeSplit[0]));
                timeType = time.Remove(0, timeSplit[0].Length);
            }
            catch
            {
                timeVal = 30;
                timeType = "x";
            }

            TimeSpan output;
            switch (timeType)
            {
                case "s":
                    output = TimeSpan.FromSeconds(timeVal);
                    break;
                case "m":
                    output = TimeSpan.FromMinutes(timeVal);
                    break;
                case "h":
                    output = TimeSpan.FromHours(timeVal);
                    break;
                // Unknown or empty suffixes land here, so "5ms" and "10" are read as seconds.
                default:
                    output = TimeSpan.FromSeconds(timeVal);
                    break;
            }

            return output;
        }
    }
}
