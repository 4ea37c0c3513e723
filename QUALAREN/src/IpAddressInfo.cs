using System;

namespace QUALAREN
{
	/// <summary>
	/// Holds information regarding the IP address.
	/// </summary>
	public class IpAddressInfo
	{
		#region fields

		private readonly string _ipAddress;
		private readonly string _countryName;
		private readonly string _countryCode;

		#endregion fields

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="IpAddressInfo"/> class.
		/// </summary>
		/// <param name="ipAddress">The IP(v4) address.</param>
		/// <param name="countryName">Name of the country.</param>
		/// <param name="countryCode">The country code.</param>
		/// <exception cref="ArgumentNullException"></exception>
		public IpAddressInfo(string ipAddress, string countryName, string countryCode)
		{
			// All three values are required and none is checked for format, so an empty string
			// passes while null throws.
			if (ipAddress == null)
			{
				throw new ArgumentNullException("ipAddress");
			}

			if (countryName == null)
			{
				throw new ArgumentNullException("countryName");
			}

			if (countryCode == null)
			{
				throw new ArgumentNullException("countryCode");
			}

			// The fields are readonly and set only here, so an instance never changes after
			// construction.
			_ipAddress = ipAddress;
			_countryName = countryName;
			_countryCode = countryCode;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// Gets the ip address.
		/// </summary>
		/// <value>
		/// The ip address.
		/// </value>
		public string IpAddress
		{
			// Returns the address exactly as passed in; no parsing or normalizing is done.
			get { return _ipAddress; }
		}

		/// <summary>
		/// Gets the name of the country.
		/// </summary>
		/// <value>
		/// The name of the country.
		/// </value>
		public string CountryName
		{
			get { return _countryName; }
		}

		/// <summary>
		/// Gets the country code.
		/// </summary>
		/// <value>
		/// The country code.
		/// </value>
		public string CountryCode
		{
			get { return _countryCode; }
		}

		#endregion properties
	}
}
