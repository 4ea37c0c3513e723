/*
 * Speed test kinds numbered from one; EnumMember fixes each serialized name.
 */
using System.Runtime.Serialization;

namespace QUALAREN.Diagnostics
{
    public enum SpeedTestType
    {
        [EnumMember(Value="PingOnly")]PingOnly = 1,
        [EnumMember(Value="Express")]Express,
        [EnumMember(Value="Full")]Full
    }
}
