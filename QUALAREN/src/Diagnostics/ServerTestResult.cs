/*
 * Serializable per-server record for one session, filled in step by step as the ping, download and
 * upload results and the score arrive. The nullable measurements are left out of the JSON while
 * null, so a test that never completed leaves no key; Score is always written and stays 0 if never
 * set.
 */
using System.Runtime.Serialization;

namespace QUALAREN.Diagnostics
{
    [DataContract]
    public class ServerTestResult
    {
        public ServerTestResult()
        {

        }

        [DataMember(Name = "ServerId")]
        public string ServerId { get; set; }

        [DataMember(Name = "CountryCode")]
        public string CountryCode { get; set; }

        [DataMember(Name = "PingMilliseconds", EmitDefaultValue = false)]
        public long? PingMilliseconds { get; set; }

        [DataMember(Name = "PingResult", EmitDefaultValue = false)]
        public SpeedGuideTestResult? PingResult { get; set; }

        [DataMember(Name = "DownloadSpeed", EmitDefaultValue = false)]
        public long? DownloadSpeed { get; set; }

        [DataMember(Name = "UploadSpeed", EmitDefaultValue = false)]
        public long? UploadSpeed { get; set; }

        [DataMember(Name = "Score")]
        public int Score { get; set; }
    }
}
