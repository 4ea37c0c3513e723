/*
 * Serializable settings holding arrays of ping and speed records named as top lists, plus a
 * nullable creation time.
 */
using System;
using System.Runtime.Serialization;
namespace QUALAREN {
    [DataContract]
    public class SettingsSerializable {
        [DataMember]
        public ServerPingInfo[] ServerPingTop { get; set; }

        [DataMember]
        public ServerSpeedInfo[] ServerSpeedTop { get; set; }

        [DataMember]
        public DateTime? ServerTopCreationTime { get; set; }
    }
}
