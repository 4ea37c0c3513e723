/*
 * Holds the bundle of static data read by the data-contract serializer: timestamps, an OpenVPN
 * protocol string, update information, a config string, plan names, and lists of servers, groups
 * and load-balancing records. After deserialization, three string members are set to empty strings
 * when missing; the lists and UpdateInfo are not. PrintFields dumps most of the bundle to the
 * client debug sink, with one log call per group and per server.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ELDERIA;
using QUALAREN.DataTypes;

namespace QUALAREN
{
    [DataContract]
    public class StaticData
    {
		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public string timestamp {
			get;
			set;
		}

		/// <summary>
		/// Carries no DataMember, so the serializer never fills it; after deserialization it is the
		/// empty string until code sets it.
		/// </summary>
		public string timestampClient {
			get;
			set;
		}
		/// <summary>
		/// Name maps this property to the openvpnProto input field, and likewise maps UpdateInfo
		/// below to version_osx.
		/// </summary>
		[DataMember(Name = "openvpnProto")]
        [System.Reflection.Obfuscation(Exclude = true)]
		public string OpenVpnProtocol {
			get;
			set;
		}
        [DataMember(Name = "version_osx")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public UpdateInfo UpdateInfo
        {
            get;
            set;
        }
		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public string config {
			get;
			set;
		}

		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public IList<string> plans {
			get;
			set;
		}

		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public IList<ServerInfo> servers {
			get;
			set;
		}

		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public IList<GroupInfo> groups
		{
			get;
			set;
		}

		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public IList<ServerLoadBalancingInfo> load
		{
			get;
			set;
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext sc)
		{
            timestamp = timestamp != null ? timestamp : String.Empty;
            timestampClient = timestampClient != null ? timestampClient : String.Empty;
            config = config != null ? config : String.Empty;
		}

        /// <summary>
        /// Dereferences plans, UpdateInfo, groups and servers without checks, so each must be
        /// present. A missing list or update block throws NullReferenceException.
        /// </summary>
        public static void PrintFields(StaticData staticData)
        {
            string logMsg = "openvpnProto = " + staticData.OpenVpnProtocol;
            Logger.WriteLine(DebugSink.Client, logMsg);

            logMsg = "config = " + staticData.config;
            Logger.WriteLine(DebugSink.Client, logMsg);

            logMsg = "load = " + staticData.load;
            Logger.WriteLine(DebugSink.Client, logMsg);

            // Each plan is followed by a newline, so the whole plan list goes out in one log entry
            // ending with a trailing newline.
            logMsg = "plans = ";
            foreach (var plan in staticData.plans)
            {
                logMsg += plan;
                logMsg += "\n";
            }
            Logger.WriteLine(DebugSink.Client, logMsg);

            logMsg = "version = ";
            logMsg += staticData.UpdateInfo.Version;
            logMsg += "\n";
            logMsg += staticData.UpdateInfo.DownloadUrl;
            logMsg += "\n";
            logMsg += staticData.UpdateInfo.ChangelogUrl;
            logMsg += "\n";
            Logger.WriteLine(DebugSink.Client, logMsg);
            int i = 0;
            foreach (var tmpitem in staticData.groups)
            {
                // The prefix increment numbers groups from 1, so the first entry logs Group #1.
                logMsg = "Group #" + ++i + ": \n";
                logMsg += "\tcc: " + tmpitem.cc + "\n";
                logMsg += "\tgroup_name: " + tmpitem.group_name + "\n";
                Logger.WriteLine(DebugSink.Client, logMsg);
            }
            // The counter is reset so servers are also numbered from 1. The per-server text
            // repeats the member layout of ServerInfo.PrintFields, without its leading newline.
            i = 0;
            foreach (var tmpitem in staticData.servers)
            {
                logMsg = "Server #: " + ++i + "\n";
                logMsg += "\tcapacity: " + tmpitem.capacity + "\n";
                logMsg += "\tcc: " + tmpitem.cc + "\n";
                logMsg += "\texcluded_from_random: " + tmpitem.excluded_from_random + "\n";
                logMsg += "\tip: " + tmpitem.ip + "\n";
                logMsg += "\tl2tp: " + tmpitem.l2tp + "\n";
                logMsg += "\tlat: " + tmpitem.lat + "\n";
                logMsg += "\tlon: " + tmpitem.lon + "\n";
                logMsg += "\tname: " + tmpitem.name + "\n";
                logMsg += "\topenvpn_tcp: " + tmpitem.openvpn_tcp + "\n";
                logMsg += "\topenvpn_udp: " + tmpitem.openvpn_udp + "\n";
                logMsg += "\tpptp: " + tmpitem.pptp + "\n";
                logMsg += "\ttcp_port: " + tmpitem.tcp_port + "\n";
                logMsg += "\tudp_port: " + tmpitem.udp_port;
                Logger.WriteLine(DebugSink.Client, logMsg);
            }
        }
    }
}
