/*
 * Carries a version, download link and changelog link under short data-contract keys.
 */
using System;
using System.Runtime.Serialization;

namespace QUALAREN.DataTypes
{
    [DataContract]
    public class UpdateInfo
    {
        public UpdateInfo() { }

        /// <summary>
        /// The serialized key names, not the property names, must match the incoming data.
        /// </summary>
        [DataMember(Name = "ver")]
        public string Version { get; set; }

        [DataMember(Name = "url")]
        public string DownloadUrl { get; set; }

        [DataMember(Name = "changelog")]
        public string ChangelogUrl { get; set; }
    }
}
