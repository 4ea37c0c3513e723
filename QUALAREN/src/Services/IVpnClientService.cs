/*
 * Read-write original and new IP address and geolocation values, each paired with its own change
 * event.
 */
using System;

namespace QUALAREN.Services
{
    public interface IVpnClientService
    {
        IpAddressInfo IpAddressOriginal { get; set; }

        IpAddressInfo IpAddressNew { get; set; }

        GeoLocationInfo GeoLocationOriginal { get; set; }

        GeoLocationInfo GeoLocationNew { get; set; }

        event EventHandler IpAddressOriginalChanged;

        event EventHandler IpAddressNewChanged;

        event EventHandler GeoLocationOriginalChanged;

        event EventHandler GeoLocationNewChanged;
    }
}
