/*
 * Formats byte counts, seconds, percentages and ping results into display strings using resource
 * format strings, and builds timestamped file names.
 */
using System;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public static class Formatter
    {
        public static string BytesToString(long bytes)
        {
            // Under 1024 shows bytes; otherwise shows whole kilobytes by integer division, so 1536
            // gives 1 and 2048 gives 2.
            if (bytes < 1024)
            {
                return string.Format(Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.Bytes, bytes);
            }
            else
            {
                return string.Format(Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.Kilobytes, (bytes / 1024));
            }
        }

        public static string FileNameGenerate(string fileNameBase, string extension)
        {
            // Appends the current UTC file time to the base and then sets the extension, giving
            // base_<ticks>.log for "log".
            return System.IO.Path.ChangeExtension(string.Format("{0}_{1}", fileNameBase, DateTime.UtcNow.ToFileTimeUtc()), extension);
        }

        public static string PingDisplayValueGet(SpeedGuideTestResult? result, long? pingMilliseconds)
        {
            // A null result counts as success; in that case a null ping shows NotAvailable.
            if ((result ?? SpeedGuideTestResult.Success) == SpeedGuideTestResult.Success)
            {
                return pingMilliseconds == null ? Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.NotAvailable : string.Format(Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.Milliseconds, pingMilliseconds.Value);
            }
            else
            {
                return SpeedGuideHelper.ToDisplayText(result.Value);
            }
        }

        public static string SecondsToString(int seconds)
        {
            if (seconds < 0)
            {
                throw new ArgumentException("Value should be positive or zero.", "seconds");
            } 
            
            // The singular format is used only for exactly one second; zero uses the plural.
            string timeFormatStr = (seconds == 1) ? Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.Second : Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.Seconds;

            return string.Format(timeFormatStr, seconds);
        }

        /// <summary>
        /// Extension method on int; the value is already a percentage.
        /// </summary>
        public static string PercentageToString(this int value)
        {
            return string.Format(Nornevik.IXRIRA.ProVpn.UI.Properties.Resources.Percentage, value);
        }

        public static string PercentageToString(Double value)
        {
            // Converts a fraction to a percent with truncation, so 0.456 becomes 45.
            return PercentageToString((int)(value * 100d));
        }
    }
}
