/*
 * Serializable record pairing a server id with a ping value held as a long.
 */
using System.Runtime.Serialization;
namespace QUALAREN {
    [DataContract]
    public class ServerPingInfo {
        [DataMember]
        public string ServerId { get; set; }

        [DataMember]
        public long Ping { get; set; }

    }
}
