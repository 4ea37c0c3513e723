/*
 * Data contract for a group entry with two string members, cc and group_name.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace QUALAREN {
    [DataContract]
    public class GroupInfo {
        [DataMember]
        [Obfuscation(Exclude = true)]
        public String cc { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public String group_name { get; set; }

        /// <summary>
        /// Replaces members that were absent or null in the input with empty strings, so readers
        /// need no null checks.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            cc = cc ?? String.Empty;
            group_name = group_name ?? String.Empty;
        }
    }
}
