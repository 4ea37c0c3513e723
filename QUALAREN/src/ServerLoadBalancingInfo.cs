/*
 * Holds one server's load-balancing record from the data-contract serializer: an address plus
 * integer counters, with the address set to an empty string when missing. PrintFields logs each
 * value on its own line between banner lines.
 */
using System;
using System.Runtime.Serialization;
using ELDERIA;

namespace QUALAREN
{
	[DataContract]
    public class ServerLoadBalancingInfo
    {
		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public string ip {
			get;
			set;
		}
		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public int cap {
			get;
			set;
		}

		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public int load {
			get;
			set;
		}
		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public int ovpn {
			get;
			set;
		}

		[DataMember]
        [System.Reflection.Obfuscation(Exclude = true)]
		public int pptp {
			get;
			set;
		}

		/// <summary>
		/// Only ip is patched; the integer members are left at 0 when absent from the input.
		/// </summary>
		[OnDeserialized]
		void OnDeserialized(StreamingContext sc)
		{
            ip = ip != null ? ip : String.Empty;
		}

        /// <summary>
        /// Writes nine separate log lines: a blank line, an opening banner, the five members, a
        /// closing banner and a blank line. The argument must not be null.
        /// </summary>
        public static void PrintFields(ServerLoadBalancingInfo serverLoadBalancingInfo)
        {
            Logger.WriteLine(DebugSink.Client, string.Empty);
            Logger.WriteLine(DebugSink.Client, "********** ServerLoadBalancingInfo fields: **********");

            Logger.WriteLine(DebugSink.Client, "ip = " + serverLoadBalancingInfo.ip);
            Logger.WriteLine(DebugSink.Client, "cap = " + serverLoadBalancingInfo.cap);
            Logger.WriteLine(DebugSink.Client, "load = " + serverLoadBalancingInfo.load);
            Logger.WriteLine(DebugSink.Client, "ovpn = " + serverLoadBalancingInfo.ovpn);
            Logger.WriteLine(DebugSink.Client, "pptp = " + serverLoadBalancingInfo.pptp);

            Logger.WriteLine(DebugSink.Client, "********** ~ServerLoadBalancingInfo fields **********");
            Logger.WriteLine(DebugSink.Client, String.Empty);
        }
    }
}
