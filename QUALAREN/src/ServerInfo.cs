/*
 * Holds one server entry as read by the data-contract serializer, with property names matching the
 * incoming field names exactly. After deserialization, any of the three string members that are
 * missing are replaced with empty strings, so later code can use them without null checks.
 * PrintFields then writes every member to the client debug sink.
 */
using System.Runtime.Serialization;
using ELDERIA;

namespace QUALAREN
{
    [DataContract]
    public class ServerInfo
    {
        /// <summary>
        /// DataMember without a Name maps each property to a serialized member of the same name, so
        /// renaming a property changes which input field fills it.
        /// </summary>
        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public int capacity
        {
            get;
            set;
        }
        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string cc
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to false when the input omits it.
        /// </summary>
        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool excluded_from_random
        {
            get;
            set;
        }

        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string ip
        {
            get;
            set;
        }

        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool l2tp
        {
            get;
            set;
        }
        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public double lat
        {
            get;
            set;
        }

        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public double lon
        {
            get;
            set;
        }

        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string name
        {
            get;
            set;
        }

        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool openvpn_tcp
        {
            get;
            set;
        }
        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool openvpn_udp
        {
            get;
            set;
        }

        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool pptp
        {
            get;
            set;
        }
        /// <summary>
        /// tcp_port and udp_port are left at 0 when the input omits them.
        /// </summary>
        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public int tcp_port
        {
            get;
            set;
        }

        [DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
        public int udp_port
        {
            get;
            set;
        }

        /// <summary>
        /// Runs after the serializer has filled the object. Members absent from the input stay
        /// null, or at their default for value types, which is why the strings are patched here.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext sc)
        {
            cc = cc != null ? cc : string.Empty;
            ip = ip != null ? ip : string.Empty;
            name = name != null ? name : string.Empty;
        }

        /// <summary>
        /// Builds one string that starts with a newline and has one tab-indented name: value line
        /// per member, in declaration order, and logs it in a single call; serverInfo must not be
        /// null.
        /// </summary>
        public static void PrintFields(ServerInfo serverInfo)
        {
            var logMsg = "\n" +
                "\tcapacity: " + serverInfo.capacity + "\n" +
                "\tcc: " + serverInfo.cc + "\n" +
                "\texcluded_from_random: " + serverInfo.excluded_from_random + "\n" +
                "\tip: " + serverInfo.ip + "\n" +
                "\tl2tp: " + serverInfo.l2tp + "\n" +
                "\tlat: " + serverInfo.lat + "\n" +
                "\tlon: " + serverInfo.lon + "\n" +
                "\tname: " + serverInfo.name + "\n" +
                "\topenvpn_tcp: " + serverInfo.openvpn_tcp + "\n" +
                "\topenvpn_udp: " + serverInfo.openvpn_udp + "\n" +
                "\tpptp: " + serverInfo.pptp + "\n" +
                "\ttcp_port: " + serverInfo.tcp_port + "\n" +
                "\tudp_port: " + serverInfo.udp_port;

            Logger.WriteLine(DebugSink.Client, logMsg);
        }
    }
}
