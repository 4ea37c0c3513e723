using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ELDERIA
{
    public static class GzipHelper
    {
        public static byte[] Decompress(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }

    public static class CryptoHelper
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes as 32 lower-case hex digits.
        /// </summary>
        public static string GenerateMD5Hash(string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
            }
        }
    }

    /// <summary>
    /// Unix timestamps are whole seconds since 1970-01-01 UTC; the DateTimes given back are UTC.
    /// </summary>
    public static class DateTimeHelper
    {
        public static long GetCurrentUnixTimestampSeconds()
        {
            return (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        }

        public static DateTime DateTimeFromUnixTimestampSeconds(long seconds)
        {
            return DateTime.UnixEpoch.AddSeconds(seconds);
        }

        /// <summary>
        /// A string that is not a number (an empty one too) reads as 0, the epoch itself.
        /// </summary>
        public static DateTime DateTimeFromUnixTimestampSeconds(string seconds)
        {
            long value;
            long.TryParse(seconds, out value);

            return DateTimeFromUnixTimestampSeconds(value);
        }

        /// <summary>
        /// True when more than minutes have passed from time to now.
        /// </summary>
        public static bool IsOlderThanMinutes(DateTime time, DateTime now, double minutes)
        {
            return (now - time).TotalMinutes > minutes;
        }

        /// <summary>
        /// For example "1 d 02:03:04" for one day, two hours, three minutes and four seconds.
        /// </summary>
        public static string ToReadableStringFull(TimeSpan span)
        {
            return string.Format("{0} d {1:00}:{2:00}:{3:00}", span.Days, span.Hours, span.Minutes, span.Seconds);
        }
    }

    public static class GisHelper
    {
        private const double EarthRadiusKm = 6371d;

        /// <summary>
        /// Great-circle distance in kilometres between two points given in degrees (haversine).
        /// </summary>
        public static double Distance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double dLat = ToRadians(latitude2 - latitude1);
            double dLon = ToRadians(longitude2 - longitude1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(latitude1)) * Math.Cos(ToRadians(latitude2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);

            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180d;
        }
    }

    public static class FileHelper
    {
        /// <summary>
        /// Copies asynchronously, replacing the destination if it exists.
        /// </summary>
        public static async Task FileCopy(string sourceFilePath, string destinationFilePath)
        {
            using (FileStream source = File.OpenRead(sourceFilePath))
            using (FileStream destination = File.Create(destinationFilePath))
            {
                await source.CopyToAsync(destination);
            }
        }
    }

    public static class StringHelper
    {
        /// <summary>
        /// The text up to its first line end; the whole text when it has none.
        /// </summary>
        public static string FirstLineGet(string text)
        {
            return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)[0];
        }

        /// <summary>
        /// Removes every occurrence of substring from text, and returns the result it also leaves
        /// in text.
        /// </summary>
        public static string RemoveSubstring(ref string text, string substring)
        {
            text = text.Replace(substring, string.Empty);
            return text;
        }

        /// <summary>
        /// The distinct lower-case words of text, split at every character that is not a letter or
        /// a digit: "United States, New York (LOC1 S2)" gives united, states, new, york, loc1, s2.
        /// </summary>
        public static ReadOnlyCollection<string> FilterWordsGet(this string text)
        {
            return text.ToLowerInvariant()
                       .Split(text.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries)
                       .Distinct()
                       .ToList()
                       .AsReadOnly();
        }
    }

    public static class ProcessHelper
    {
        /// <summary>
        /// Runs the program to its end and returns what it wrote to standard output.
        /// </summary>
        public static string ProcessOutputGet(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                return output;
            }
        }

        /// <summary>
        /// Starts the program and does not wait for it.
        /// </summary>
        public static void Start(string fileName, string arguments)
        {
            using (Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
            }
        }
    }
}
