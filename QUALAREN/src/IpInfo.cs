/*
 * Holds one geolocation lookup result for an IP address as a data contract, so a DataContract
 * serializer can fill the marked properties from a response. After deserialization, a callback
 * turns every missing string into an empty string, so callers can concatenate or compare them
 * without null checks. Numeric members left out of the data keep their default of zero.
 * PrintFields writes every property to the debug log, and ExtractGeoCoordinates copies the
 * latitude and longitude into the GeoCoordinates form that the Server constructor takes for its
 * distance calculation.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using ELDERIA;

namespace QUALAREN
{
    [DataContract]
    public class IpInfo
    {
        [DataMember]
        [Obfuscation(Exclude = true)]
        public string continent_code { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string country_code { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string country_code3 { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string country_name { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string region { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string city { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string postal_code { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public double latitude { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public double longitude { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public int dma_code { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public int area_code { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string IP { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string isp { get; set; }

        [DataMember]
        [Obfuscation(Exclude = true)]
        public string org { get; set; }

        /// <summary>
        /// Carries no DataMember attribute, so the serializer never fills it; after deserialization
        /// it is an empty string until other code sets it.
        /// </summary>
        public string bindIP { get; set; }

        /// <summary>
        /// Runs after the serializer has filled the object. DataContract deserialization skips
        /// constructors and initializers, so string members absent from the data would otherwise
        /// stay null. The double and int members need no handling because they cannot be null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext sc)
        {
            continent_code = continent_code != null ? continent_code : String.Empty;
            country_code = country_code != null ? country_code : String.Empty;
            country_code3 = country_code3 != null ? country_code3 : String.Empty;
            country_name = country_name != null ? country_name : String.Empty;
            region = region != null ? region : String.Empty;
            city = city != null ? city : String.Empty;
            postal_code = postal_code != null ? postal_code : String.Empty;
            IP = IP != null ? IP : String.Empty;
            isp = isp != null ? isp : String.Empty;
            org = org != null ? org : String.Empty;
            bindIP = bindIP != null ? bindIP : String.Empty;
        }

        /// <summary>
        /// Expects a non-null ipInfo; each line joins a label with its value, and a null string
        /// value prints as nothing after the equals sign.
        /// </summary>
        public static void PrintFields(IpInfo ipInfo)
        {
            Logger.WriteLine(Logger.Debug, String.Empty);
            Logger.WriteLine(Logger.Debug, "********** IpInfo fields: **********");
            Logger.WriteLine(Logger.Debug, "continent_code = " + ipInfo.continent_code);
            Logger.WriteLine(Logger.Debug, "country_code = " + ipInfo.country_code);
            Logger.WriteLine(Logger.Debug, "country_code3 = " + ipInfo.country_code3);
            Logger.WriteLine(Logger.Debug, "country_name = " + ipInfo.country_name);
            Logger.WriteLine(Logger.Debug, "region = " + ipInfo.region);
            Logger.WriteLine(Logger.Debug, "city = " + ipInfo.city);
            Logger.WriteLine(Logger.Debug, "postal_code = " + ipInfo.postal_code);
            Logger.WriteLine(Logger.Debug, "latitude = " + ipInfo.latitude);
            Logger.WriteLine(Logger.Debug, "longitude = " + ipInfo.longitude);
            Logger.WriteLine(Logger.Debug, "dma_code = " + ipInfo.dma_code);
            Logger.WriteLine(Logger.Debug, "area_code = " + ipInfo.area_code);
            Logger.WriteLine(Logger.Debug, "IP = " + ipInfo.IP);
            Logger.WriteLine(Logger.Debug, "isp = " + ipInfo.isp);
            Logger.WriteLine(Logger.Debug, "org = " + ipInfo.org);
            Logger.WriteLine(Logger.Debug, "bindIP = " + ipInfo.bindIP);
            Logger.WriteLine(Logger.Debug, "********** ~IpInfo fields **********");
            Logger.WriteLine(Logger.Debug, String.Empty);
        }

        /// <summary>
        /// Convert latitude and longitude into type double
        /// </summary>
        /// <param name="ipInfo"></param>
        public static GeoCoordinates ExtractGeoCoordinates(IpInfo ipInfo)
        {
            // GeoCoordinates is a struct, so assigning both of its fields below makes it usable
            // without a constructor call.
            GeoCoordinates geoCoordinates;

            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";
            nfi.NumberGroupSizes = new int[] {3};

            // Carries the values across as they are, e.g. latitude 48.85 and longitude 2.35 give
            // coordinates of (48.85, 2.35).
            geoCoordinates.latitude = System.Convert.ToDouble(ipInfo.latitude, nfi);
            geoCoordinates.longitude = System.Convert.ToDouble(ipInfo.longitude, nfi);
            return geoCoordinates;
        }
    }
}
