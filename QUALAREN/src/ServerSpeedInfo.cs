/*
 * Serializable record pairing a server id with a speed value held as a long.
 */
using System.Runtime.Serialization;
namespace QUALAREN {
    [DataContract]
    public class ServerSpeedInfo {
        [DataMember]
        public string ServerId { get; set; }

        [DataMember]
        public long Speed { get; set; }

    }
}
