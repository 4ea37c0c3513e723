/*
 * Represents one connectable server whose position, flag code, IP address, ports and supported
 * protocols come from the constructor. The constructor also derives two values once: a display
 * address taken from the title before any parenthesis, and the whole-kilometre distance from the
 * given device coordinates, computed through GisHelper. Load figures arrive later through LoadSet,
 * which keeps capacity, load and their ratio consistent. Static helpers format titles with
 * distance or ping, derive a country name from a connected server's title, and write server
 * details to the debug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ELDERIA;

namespace QUALAREN
{
    public class Server : ServerBase, IConnectionInfo
    {
        private double _latitude;
        private double _longitude;
        private readonly int _distanceKm;
        private readonly string _address;
        private string flagIconCode;
        private string ipAddress;
        private readonly bool _randomIncludable;
        private int portTCP;
        private int portUDP;
        private ServerProtocolType protocols;
        private Group m_group;
        private bool toBeDeleted;
        
        /// <summary>
        /// Load divided by capacity as stored by LoadSet; it is 0 until LoadSet runs.
        /// </summary>
        private double _loadPercentage;

        public Server(string title, double latitude, double longitude, string flagIconFileName,
            string ipAddress, ServerProtocolType protocols, bool randomIncludable, int portTCP, int portUDP,
            GeoCoordinates geoCoordinates)
            : base(title)
        {
            _latitude = latitude;
            _longitude = longitude;
            flagIconCode = flagIconFileName;
            this.ipAddress = ipAddress;
            this.protocols = protocols;
            _randomIncludable = randomIncludable;
            this.portTCP = portTCP;
            this.portUDP = portUDP;           
            toBeDeleted = false;
            // The base(title) call has already run, so Title is available to AddressInit here.
            _address = AddressInit();
            // Latitude and Longitude return the fields assigned above, so those fields must be set
            // first. The cast to int drops any fraction, e.g. 12.9 km is stored as 12.
            _distanceKm = (int)GisHelper.Distance(Latitude, Longitude,
                geoCoordinates.latitude, geoCoordinates.longitude);
        }

        /// <summary>
        /// Cuts the title at the first '(' and trims it, e.g. "Paris (FR)" becomes "Paris". A title
        /// with no '(' is only trimmed, and a title starting with '(' gives an empty string.
        /// </summary>
        private string AddressInit()
        {
            string appAddress = null;

            int index = Title.IndexOf('(');
            if(index >= 0)
            {
                appAddress = Title.Substring(0, index).Trim();
            }
            else
            {
                appAddress = Title.Trim();
            }

            return appAddress;
        }

        /// <summary>
        /// Accepts null and logs a notice instead. A null title or IP is shown as the word null.
        /// </summary>
        public static void PrintFields(IConnectionInfo server)
        {
            if(server == null)
            {
                Logger.WriteLine(Logger.Debug, "Server.PrintFields(): server object is null");
                return;
            }

            Logger.WriteLine(Logger.Debug,
                "\n\n********** Server fields: **********" +
                "\ntitle = " + (server.Title == null ? "null" : server.Title) +
                "\nipAddress = " + (server.IpAddress == null ? "null" : server.IpAddress) +
                "\nportTCP = " + server.PortTCP +
                "\nportUDP = " + server.PortUDP +
                "\n********** ~Server fields **********\n\n");
        }

        /// <summary>
        /// A null or empty list still writes the opening and closing banners, with no titles
        /// between them.
        /// </summary>
        public static void PrintServers(IList<ServerBase> servers)
        {
            Logger.WriteLine(Logger.Debug, "\n\n********** Servers: **********");
            if(servers == null || servers.Count == 0)
            {
                Logger.WriteLine(Logger.Debug, "\n********** ~Servers **********\n\n");
                return;
            }

            foreach(var server in servers)
            {
                Logger.WriteLine(Logger.Debug, "Server title = " + (server.Title ?? "null"));
            }

            Logger.WriteLine(Logger.Debug, "\n********** ~Servers **********\n\n");
        }

        public override double Latitude
        {
            get { return _latitude; }
        }

        public override double Longitude
        {
            get { return _longitude; }
        }

        /// <summary>
        /// Distance to the server, computed based on current GPS/IP device coordinates 
        /// </summary>
        public override int DistanceKm
        {
            get { return _distanceKm; }
        }

        public string Address
        {
            get { return _address; }
        }

        public override string FlagIconCode
        {
            get { return flagIconCode; }
        }

        public override string IpAddress
        {
            get { return ipAddress; }
        }

        public override bool RandomIncludable
        {
            get { return _randomIncludable; }
        }

        public int PortTCP
        {
            get { return portTCP; }
            set { portTCP = value; }
        }

        public int PortUDP
        {
            get { return portUDP; }
            set { portUDP = value; }
        }

        public override ServerProtocolType Protocols
        {
            get { return protocols; }
            set { protocols = value; }
        }

        /// <summary>
        /// True only when both the PPTP and OpenVPN flags are set in protocols.
        /// </summary>
        public bool SupportsAllProtocols()
        {
            return (protocols & ServerProtocolType.PPTP) > 0 && (protocols & ServerProtocolType.OpenVPN) > 0;
        }
        
        public override Group Group
        {
            get { return m_group; }
            set { m_group = value; }
        }

        public bool ToBeDeleted
        {
            get { return toBeDeleted; }
            set { toBeDeleted = value; }
        }
       
        public int Capacity { get; private set; }

        public int Load { get; private set; }

        public override double LoadPercentage { get { return _loadPercentage; } }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Both values must be zero or more. The ratio is load over capacity, e.g. load 50 of
        /// capacity 200 gives 0.25. It is not capped, so load 300 of 200 gives 1.5, and a capacity
        /// of zero yields 0 instead of dividing by zero.
        /// </summary>
        public void LoadSet(int capacity, int load)
        {
            if(capacity < 0)
            {
                throw new ArgumentException("Capacity value cannot be negative.");
            }

            if(load < 0)
            {
                throw new ArgumentException("Load value cannot be negative.");
            }

            Capacity = capacity;
            Load = load;
            _loadPercentage = Capacity <= 0 ? 0d : (double)load / capacity;
        }

        /// <summary>
        /// Two servers match only when country, state, city and location id are all equal. This
        /// server's values must be non-null, because Equals is called on them.
        /// </summary>
        public override bool IsSameLocation(ServerBase otherServer)
        {
            return Country.Equals(otherServer.Country) && State.Equals(otherServer.State)
                   && City.Equals(otherServer.City) && LocationId.Equals(otherServer.LocationId);
        }

        /// <summary>
        /// A null list throws; otherwise membership uses List.Contains, which relies on Equals.
        /// </summary>
        public bool BelongToSet(List<Server> servers)
        {
            if(servers == null)
            {
                throw new ArgumentNullException("servers");
            }

            return servers.Contains(this);
        }

        public override Server ConnectionInfoGet()
        {
            return this;
        }

        /// <summary>
        /// The static string.Equals compares ordinally and treats two nulls as equal.
        /// </summary>
        public override bool EqualsOrContents(string id)
        {
            return string.Equals(Id, id);
        }
        
        /// <summary>
        /// Distance is kept in whole kilometres, so anything under 1 km is stored as 0 and shown as
        /// "&lt;1", e.g. "Paris (&lt;1 km)"; a distance of 12 gives "Paris (12 km)".
        /// </summary>
        public static string TitleWithDistanceGet(ServerBase server)
        {
            return string.Format("{0} ({1} km)", server.Title,
                                 server.DistanceKm <= 0 ? "<1" : server.DistanceKm.ToString());
        }
                        
        /// <summary>
        /// Callers must make sure Ping has a value first; with 35 the result is "Paris (35 ms)".
        /// </summary>
        public static string TitleWithPingGet(ServerBase server)
        {
            if(!server.Ping.HasValue)
            {
                throw new InvalidOperationException("Ping has no value.");
            }

            return string.Format("{0} ({1} ms)", server.Title,
                                 server.Ping.Value);
        }

        /// <summary>
        /// A title containing Virtual is split on "Virtual" and "(" and the middle piece is kept,
        /// e.g. "Virtual Canada (Toronto)" gives "Canada". Other titles keep everything before the
        /// first comma without trimming, e.g. "USA, New York" gives "USA". Exact UK and USA values
        /// are then spelled out.
        /// </summary>
        public static string NewIspLocationNameGet(string connectedServerTitle)
        {
            string location = string.Empty;

            if(connectedServerTitle.Contains("Virtual"))
            {
                location = connectedServerTitle.Split(new string[] { "Virtual", "(" }, StringSplitOptions.None)[1].Trim();
            }
            // title format: "something1, something2,..."
            else
            {
                location = connectedServerTitle.Split(new char[] {','})[0]; 
            }

            if(location == "UK")
                location = "United Kingdom";
            else if(location == "USA")
                location = "United States";

            return location;
        }
    }
}
