/*
 * Groups several servers into one selectable entry. Distance and coordinates are averaged once at
 * construction. Load, flag, IP address and random-inclusion flag are read live from whichever
 * member currently has the lowest load. That member is picked by the Server property on every
 * access, and ConnectionInfoGet also returns it for connecting. Matching by id succeeds when any
 * member carries that id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ELDERIA;

namespace QUALAREN
{
    /// <summary>
    /// server aggregate.
    /// </summary>
    public class ServerAggregate : ServerBase
    {
        /// <summary>
        /// distance kilometers
        /// </summary>
        private int _distanceKm;
       
        /// <summary>
        /// latitude
        /// </summary>
        private readonly double _latitude;
       
        /// <summary>
        /// longitude
        /// </summary>
        private readonly double _longitude;

        private readonly ReadOnlyCollection<Server> _servers;


        /// <summary>Initializes a new instance of the ServerAggregate class with the specified title.</summary>
        /// <param name="title">The title of the server</param>
        /// <param name="servers">server agoregated.</param>
        public ServerAggregate(string title, System.Collections.Generic.IEnumerable<Server> servers) : base(title)
        {
            // Null is rejected here. An empty sequence is not, but the Average calls below throw
            // InvalidOperationException for it, so at least one server is required.
            if (servers == null)
            {
                throw new ArgumentNullException("servers");
            }

            _servers = servers.ToReadOnly();


            // The cast truncates the mean toward zero: members 10 km and 11 km away average 10.5,
            // which is stored as 10.
            _distanceKm = (int) servers.Average(item => item.DistanceKm);

            _latitude = servers.Average(item => item.Latitude);
            _longitude = servers.Average(item => item.Longitude);

        }

        /// <summary>Gets or sets the VPN protocols of the server</summary>
        public override ServerProtocolType Protocols
        {
            // Always reports both protocol types, whatever the members support.
            get { return ServerProtocolType.Both; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>Gets the country flag icon code.</summary>
        public override string FlagIconCode
        {
            get { return Server.FlagIconCode; }
        }

        /// <summary>group</summary>
        public override Group Group
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public override bool IsSameLocation(ServerBase server)
        {
            throw new NotImplementedException();
        }

        public override int DistanceKm
        {
            get { return _distanceKm; }
        }

        public override double LoadPercentage
        {
            get { return Server.LoadPercentage; }
        }

        public override double Latitude
        {
            get { return _latitude; }
        }

        public override double Longitude
        {
            get { return _longitude; }
        }

        public override string IpAddress
        {
            get { return Server.IpAddress; }
        }

        public override bool RandomIncludable
        {
            get { return Server.RandomIncludable; }
        }



        public ReadOnlyCollection<Server> Servers
        {
            get
            {
                return _servers;
            }
        }





        public Server Server
        {
            get
            {
                // Recomputed on every call, so it follows load changes. OrderBy is a stable sort,
                // so with loads 40, 15 and 15 the first 15% server in the collection wins.
                return Servers.OrderBy(item => item.LoadPercentage).First();
            }
        }

        public override Server ConnectionInfoGet()
        {
            return Server;
        }

        public override bool EqualsOrContents(string id)
        {
            // string.Equals here is an ordinal, case-sensitive comparison.
            return Servers.Any(server => string.Equals(server.Id, id));
        }
    }
}
