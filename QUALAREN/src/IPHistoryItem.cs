using System;

namespace QUALAREN
{
    /// <summary>
    /// Immutable record of one past connection: time, server, address and country code.
    /// </summary>
    public class IPHistoryItem
    {
        private DateTime _timestamp;
        private string _serverName;
        private string _ipAddress;
        private string _countryCode;

        public IPHistoryItem(DateTime timestamp, string serverName, string ipAddress, string countryCode)
        {
            _timestamp = timestamp;
            _serverName = serverName;
            _ipAddress = ipAddress;
            _countryCode = countryCode;
        }

        
        public DateTime TimeStamp
        {
            get { return _timestamp; }
        }

        public string ServerName
        {
            get { return _serverName; }
        }
        public string IPAddress
        {
            get { return _ipAddress; }
        }

        public string CountryCode
        {
            get { return _countryCode; }
        }

        /// <summary>
        /// Writes the fields in the order timestamp, country code, server name, address; the loader
        /// in IPHistoryManager reads them back by this position.
        /// </summary>
        public static string ToTabDelimitedString(IPHistoryItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The timestamp is written as ISO 8601 ("o"), which reads back the same in any culture;
            // a tab inside any field would shift the columns when the line is read back.
            return String.Format("{0:o}\t{1}\t{2}\t{3}", item.TimeStamp, item.CountryCode, item.ServerName, item.IPAddress);
        }
    }
}
