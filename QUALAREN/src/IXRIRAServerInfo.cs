/*
 * Internal data contract describing one server entry through five string members: name, ip, udp,
 * tcp and dummy.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace QUALAREN {
    [DataContract]
    internal class IXRIRAServerInfo {
        public IXRIRAServerInfo() { }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public String name { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public String ip { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public String udp { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public String tcp { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public String dummy { get; set; }

        /// <summary>
        /// After deserialization each member that was absent or null becomes an empty string, so
        /// consumers see empty text rather than null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            this.name = this.name ?? String.Empty;
            this.ip = this.ip ?? String.Empty;
            this.udp = this.udp ?? String.Empty;
            this.tcp = this.tcp ?? String.Empty;
            this.dummy = this.dummy ?? String.Empty;
        }
    }
}
