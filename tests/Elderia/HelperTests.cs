/*
 * Checks the static helpers of the ELDERIA library one at a time. The tests cover gzip and JSON
 * decoding chained as for downloaded data, JSON writing that follows data-contract attributes, MD5
 * formatting, Unix-time conversion and age comparison, and the password encryption round trip. No
 * test depends on another.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Text;
using ELDERIA;
using Xunit;

namespace Nornevik.Tests.Elderia
{
    public class HelperTests
    {
        /// <summary>
        /// The JSON keys come from the DataMember names. NotOnTheWire has no DataMember, so the
        /// serializer leaves it out.
        /// </summary>
        [DataContract]
        public class WireRecord
        {
            [DataMember(Name = "ip")]
            public string Ip { get; set; }

            [DataMember(Name = "load")]
            public double Load { get; set; }

            [DataMember(Name = "when")]
            public DateTime When { get; set; }

            public string NotOnTheWire { get; set; }
        }

        [Fact]
        public void GzippedJsonIsReadBackAsHttpDataLoaderReadsStaticData()
        {
            byte[] compressed;
            using (var output = new MemoryStream())
            {
                // The inner using disposes the gzip stream before ToArray, so its trailer has
                // already been written into output when the bytes are copied.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] json = Encoding.UTF8.GetBytes("{\"ip\":\"127.0.0.2\",\"load\":0.25}");
                    gzip.Write(json, 0, json.Length);
                }
                compressed = output.ToArray();
            }

            // The bytes are decompressed, decoded as UTF-8 and then parsed. The JSON has no "when"
            // key, so When keeps its default.
            WireRecord record = JsonHelper.Deserialize<WireRecord>(Encoding.UTF8.GetString(GzipHelper.Decompress(compressed)));

            Assert.Equal("127.0.0.2", record.Ip);
            Assert.Equal(0.25, record.Load);
        }

        [Fact]
        public void JsonRoundTripKeepsDataMembersOnly()
        {
            var record = new WireRecord { Ip = "127.0.0.3", Load = 0.5, When = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), NotOnTheWire = "x" };
            var writer = new StringWriter();

            JsonHelper.Serialize(record, writer, true);
            WireRecord back = JsonHelper.Deserialize<WireRecord>(new StringReader(writer.ToString()));

            Assert.Contains("\"ip\": \"127.0.0.3\"", writer.ToString());
            // When is compared after ToUniversalTime because the value read back may carry a
            // different Kind. The tuple compares all three members at once.
            Assert.Equal((record.Ip, record.Load, record.When), (back.Ip, back.Load, back.When.ToUniversalTime()));
            Assert.Null(back.NotOnTheWire);
            // Malformed input raises SerializationException rather than returning an object.
            Assert.Throws<SerializationException>(() => JsonHelper.Deserialize<WireRecord>("{not json"));
        }

        [Fact]
        public void Md5IsLowerCaseHex()
        {
            Assert.Equal("5f933566e6a228758725650790720349", CryptoHelper.GenerateMD5Hash("password"));
        }

        [Fact]
        public void UnixTimeRoundTripsAndAgeIsCompared()
        {
            long now = DateTimeHelper.GetCurrentUnixTimestampSeconds();
            DateTime nowTime = DateTimeHelper.DateTimeFromUnixTimestampSeconds(now);

            // The timestamp has whole-second resolution, so nowTime can trail UtcNow by up to a
            // second. The 0 to 2 range allows for that and for a slow step.
            Assert.InRange((DateTime.UtcNow - nowTime).TotalSeconds, 0, 2);
            Assert.Equal(nowTime, DateTimeHelper.DateTimeFromUnixTimestampSeconds(now.ToString()));
            // StaticData's timestampClient starts empty: it reads as the epoch.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc), DateTimeHelper.DateTimeFromUnixTimestampSeconds(string.Empty));
            // The limit is strict. 300 seconds back is an age of exactly 5:00, which is not older
            // than 5 minutes. 301 seconds back is 5:01, which is.
            Assert.False(DateTimeHelper.IsOlderThanMinutes(DateTimeHelper.DateTimeFromUnixTimestampSeconds(now - 300), nowTime, 5));
            Assert.True(DateTimeHelper.IsOlderThanMinutes(DateTimeHelper.DateTimeFromUnixTimestampSeconds(now - 301), nowTime, 5));
        }

        [Fact]
        public void PasswordProtectorRoundTripsALongPassword()
        {
            // A long value ending in a non-ASCII character checks that both length and encoding
            // survive the round trip.
            string password = new string('p', 100) + "ä1";

            string encrypted = PasswordProtector.EncryptPassword(password);

            Assert.NotEqual(password, encrypted);
            Assert.Equal(password, PasswordProtector.DecryptPassword(encrypted));
            // Decrypting sixteen zero bytes, base64-encoded, gives the empty string instead of an
            // exception.
            Assert.Equal(string.Empty, PasswordProtector.DecryptPassword(Convert.ToBase64String(new byte[16])));
        }
    }
}
