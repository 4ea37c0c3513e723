/*
 * Describes server load as a data contract: a timestamp string plus a list of per-server entries,
 * which PrintFields writes to the debug log with a running number. LoadBalancingThreshold exposes
 * a fixed, read-only list of four integer thresholds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using ELDERIA;

namespace QUALAREN
{
    [DataContract]
    public class LoadBalancingInfo
    {
        [DataMember]
        [Obfuscation(Exclude = true)]
        public string timestamp { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public IList<ServerLoadBalancingInfo> load { get; set; }

        /// <summary>
        /// Only timestamp gets a default; load stays null if the data omits it.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            timestamp = timestamp != null ? timestamp : String.Empty;
        }

        public static void PrintFields(LoadBalancingInfo loadBalancingInfo)
        {
            int num = 0;
            foreach (var item in loadBalancingInfo.load)
            {
                // The pre-increment numbers servers from 1, and PrintFields needs load to be
                // non-null for this loop.
                Logger.WriteLine(Logger.Debug, "Server #: " + ++num + "\n\t ");
                ServerLoadBalancingInfo.PrintFields(item);
            }
        }
    }

    public static class LoadBalancingThreshold
    {
        public static ReadOnlyCollection<int> Values
        {
            get { return _values; }
        }
        
        /// <summary>
        /// Built once at type initialization; the read-only wrapper stops callers of Values from
        /// changing the shared list.
        /// </summary>
        private static ReadOnlyCollection<int> _values = new int[]
                                                         {
                                                             20, 30, 50, 60
                                                         }.ToReadOnly();
    }
}
