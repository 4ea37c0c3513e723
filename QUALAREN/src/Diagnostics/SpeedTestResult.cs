/*
 * Data contract for one saved session log: the test type, the session's completion time in UTC,
 * and the per-server results in the order the servers were started.
 */
using System;
using System.Runtime.Serialization;

namespace QUALAREN.Diagnostics
{
    [DataContract]
    public class SpeedTestResult
    {
        public SpeedTestResult()
        {

        }

        [DataMember(Name = "SpeedTestType")]
        public SpeedTestType SpeedTestType { get; set; }

        [DataMember(Name = "SpeedTestTime")]
        public DateTime SpeedTestTime { get; set; }

        [DataMember(Name = "ServerTestResults")]
        public ServerTestResult[] ServerTestResults { get; set; }
    }
}
