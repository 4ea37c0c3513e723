using System;

namespace QUALAREN
{
	/// <summary>
	/// Holds information regarding a use's location.
	/// </summary>
	public class GeoLocationInfo
	{
		#region fields

		private readonly string _city;
		private readonly GeoCoordinates _geoCoordinates;

		#endregion fields

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoLocationInfo"/> class.
		/// </summary>
		/// <param name="city">The city.</param>
		/// <param name="geoCoordinates">The geo coordinates.</param>
		/// <exception cref="System.ArgumentNullException">city</exception>
		public GeoLocationInfo(string city, GeoCoordinates geoCoordinates)
		{
			// Only the city is checked; the coordinates are stored as given.
			if (city == null)
			{
				throw new ArgumentNullException("city");
			}

			_city = city;
			// Stored without any check, unlike the city.
			_geoCoordinates = geoCoordinates;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Gets the city.
		/// </summary>
		/// <value>
		/// The city.
		/// </value>
		public string City
		{
			get { return _city; }
		}

		/// <summary>
		/// Gets the geo coordinates.
		/// </summary>
		/// <value>
		/// The geo coordinates.
		/// </value>
		public GeoCoordinates GeoCoordinates
		{
			get { return _geoCoordinates; }
		}

		#endregion properties
	}
}
