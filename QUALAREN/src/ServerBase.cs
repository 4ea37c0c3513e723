using System;
using ELDERIA;
using System.Text.RegularExpressions;

namespace QUALAREN
{
    /// <summary>
    /// base/abstract server class.
    /// </summary>
    public abstract class ServerBase : ServerProviderBase, IComparable<ServerBase>, IComparable, ISelectable
    {
        private readonly string _country;
        private readonly string _city;
        private readonly string _state;
        private readonly string _locationId;
        private readonly string _locationServerId;
        private bool _isIncludedToRandom;

        public abstract ServerProtocolType Protocols { get; set; }
        public abstract string FlagIconCode { get; }
        public abstract bool RandomIncludable { get; }
        public abstract int DistanceKm { get; }
        public abstract double LoadPercentage { get; }
        public abstract double Latitude { get; }
        public abstract double Longitude { get; }
        public abstract string IpAddress { get; }
        public abstract Group Group { get; set; }

        public abstract bool IsSameLocation(ServerBase server);
        public abstract bool EqualsOrContents(string id);

        public event EventHandler IsIncludedToRandomChanged;


        /// <summary>Initializes a new instance of the ServerBase class with the specified title.</summary>
        /// <param name="title">The title of the server</param>
        public ServerBase(string title) : base(title, title)
        {
            // The title is also passed as the Id through the base constructor. Both must be
            // non-null, since the base throws on null.
            ParseServerTitle(title, out _country, out _state, out _city, out _locationId, out _locationServerId);
        }

        /// <summary>Gets the country</summary>
        public string Country
        {
            get { return _country; }
        }

        /// <summary>Gets the city</summary>
        public string City
        {
            get { return _city; }
        }

        /// <summary>Gets the state</summary>
        public string State
        {
            get { return _state; }
        }

        /// <summary>Gets the location id</summary>
        public string LocationId
        {
            get { return _locationId; }
        }

        /// <summary>Gets the location server id</summary>
        public string LocationServerId
        {
            get { return _locationServerId; }
        }

        /// <summary>Get or set the included to random state of the server</summary>
        public bool IsIncludedToRandom
        {
            get
            {
                return _isIncludedToRandom;
            }
            set
            {
                // Raises the event only on a real change, so setting the same value again is
                // silent.
                if (_isIncludedToRandom != value)
                {
                    _isIncludedToRandom = value;
                    OnIsIncludedToRandomChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>Gets or sets the ping</summary>
        public long? Ping { get; set; }

        /// <summary>Gets or sets the speed</summary>
        public long? Speed { get; set; }

        #region ISelectable

        string ISelectable.Id
        {
            get { return Id; }
        }

        bool ISelectable.IsSelected
        {
            // ISelectable selection is the same flag as inclusion in random choice. Selecting
            // through either path raises IsIncludedToRandomChanged.
            get { return IsIncludedToRandom; }
            set { IsIncludedToRandom = value; }
        }

        #endregion

        /// <summary>Called when the included to random state of the server has been changed</summary>
        protected void OnIsIncludedToRandomChanged(EventArgs args)
        {
            // Copying the handler to a local keeps an unsubscribe between the null check and the
            // call from causing a null reference.
            var handler = IsIncludedToRandomChanged;
            if (handler != null)
                handler(this, args);
        }

        public event EventHandler LoadPercentageChanged;

        /// <summary>Called when the load percentage has been changed</summary>
        protected void OnLoadPercentageChanged(EventArgs args)
        {
            var handler = LoadPercentageChanged;
            if (handler != null)
                handler(this, args);
        }

        private void ParseServerTitle(string title, out string country, out string state, out string city, out string locationId, out string locationServerId)
        {
            // The title is split on commas and each part is trimmed. "US, CA, Los Angeles" gives
            // three parts: country, state and city.
            string[] titleItems = Array.ConvertAll(title.Split(','), s => s.Trim());

            // The first part is always the country. Titles with more than three parts keep only
            // the country, and every other field stays empty.
            country = titleItems[0];
            state = string.Empty;
            city = string.Empty;
            locationId = string.Empty;
            locationServerId = string.Empty;
            if (titleItems.Length == 1)
            {
                return;
            }
            // With two parts, the second is the city and there is no state.
            if (titleItems.Length == 2)
            {
                ParseCity(titleItems[1], out city, ref locationId, ref locationServerId);
                return;
            }

            if (titleItems.Length == 3)
            {
                state = titleItems[1];
                ParseCity(titleItems[2], out city, ref locationId, ref locationServerId);
            }
        }

        private void ParseCity(string text, out string city, ref string locId, ref string locServerId)
        {
            // The location tag is sought only after some city text. A tag at index 0, or no tag at
            // all, leaves the whole text as the city.
            int startingIndex = text.IndexOf("(LOC");

            if (startingIndex > 0)
            {
                city = text.Substring(0, startingIndex).Trim();
                // Takes the digit runs that follow "LOC" or "S" and end in whitespace or ")". For
                // "Paris (LOC12 S3)" the city is "Paris", the location id is "12" and the location
                // server id is "3".
                var matches = Regex.Matches(text.Substring(startingIndex).Trim(), @"(?<=(LOC|S))\d+(?=(\s|\)))");
                locId = matches.Count > 0 ? matches[0].Value : string.Empty;
                locServerId = matches.Count > 1 ? matches[1].Value : string.Empty;
            }
            else
            {
                city = text;
            }
        }

        /// <summary>Comparison logic which is used for sorting ServerBase elements</summary>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the comparands.
        /// Returns less than zero if the current instance precedes otherServer in the sort order.
        /// Returns zero if the current instance occurs in the same position in the sort order as otherServer.
        /// Returns greater than zero if the current instance follows otherServer.
        /// </returns>
        /// <param name="otherServer">A ServerBase object to compare with. This object can not be null.</param>
        public int CompareTo(ServerBase otherServer)
        {
            // Ordering is by Title using culture-sensitive string comparison. The null checks turn
            // a null title into an explicit exception rather than a NullReferenceException.
            if (Title == null)
                throw new InvalidOperationException("Operation is not valid due to the current state of the object. title is null");

            if (otherServer == null)
                throw new ArgumentNullException("otherServer");

            if (otherServer.Title == null)
                throw new InvalidOperationException("Operation is not valid due to the current state of the object. otherServer.title is null");

            // The Compare should respect the exception when one of the operands is null
            return Title.CompareTo(otherServer.Title);
        }

        /// <summary>Compares this instance to a specified object and returns an indication of their relative values.</summary>
        /// <remarks>CompareTo(object) implements the <see cref="IComparable"/> interface.  This method,
        /// the object must be of type Server, otherwise an exception is thrown. 
        /// The return value of Compare() must be interpreted as described in the following table:		
        /// 		
        /// Return Value	Description
        /// Less than zero	This instance title is less than Server
        /// Zero	This instance equals Server
        /// Greater than zero	This instance is greater than Server
        ///		
        /// In cases where the object is null or not of type Server, CompareTo() throws an ArgumentNullException or InvalidCastException.  If title is null, this method 
        /// throws an InvalidOperationException. </remarks>
        /// <exception cref="ArgumentNullException">The object to compare is null</exception>
        /// <exception cref="InvalidCastException">the object to compare is not of type Server</exception>
        /// <exception cref="InvalidOperationException">this ServerBase object's title property is null.</exception>
        /// <param name="obj">An object.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared.
        /// Returns less than zero if the title of this instance is less than the title of the specified object.
        /// Returns zero if the title of this instance equals the title of the specified object.
        /// Returns greater than zero if the title of this instance is greater than the title of the specified object.
        /// </returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Only a Server is accepted, so an aggregate passed as an object throws
            // InvalidCastException even though it is a ServerBase.
            Server s = obj as Server;
            if (s == null)
                throw new InvalidCastException("obj is not of type Server");

            return CompareTo(s);
        }

        /// <summary>
        /// Public trigger so that code updating load data can notify listeners. The class itself
        /// never raises this event.
        /// </summary>
        public void RaiseLoadPercentageChanged()
        {
            OnLoadPercentageChanged(EventArgs.Empty);
        }
    }
}
