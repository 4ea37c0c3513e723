/*
 * Flag values where Both equals OpenVPN | PPTP, that is 1 | 2 = 3.
 */
using System;

namespace QUALAREN
{
    [Flags]
    public enum ServerProtocolType
    {
        OpenVPN = 1,
        PPTP = 2,
        Both = 3
    }
}
