/*
 * Holds shared literals: billing field keys, UI texts for random-server entries and server groups,
 * fixed identifier strings, file and registry names, numeric limits and web addresses. Nested
 * static classes group report file names, URL templates and VPN client names. Several URLs are
 * composed at compile time from the HTTPS prefix, a literal placeholder token in the host position
 * and a path. They are templates until that token is replaced.
 */
using System;

namespace QUALAREN
{
	public static class Constants
	{
		///////////////////////////////////////////////////////
		// Billing Parameter Names
		///////////////////////////////////////////////////////

		public const string BILL_NAME = "USERNAME";
		public const string BILL_USERID = "USERID";
		public const string BILL_EMAIL = "EMAIL";
		/// <summary>
		/// Key values differ from the member names: BILL_PERIOD holds BILLING_CYCLE and BILL_EXPIRY
		/// holds TIME_UNTIL. A lookup must use the string value, not the constant's name.
		/// </summary>
		public const string BILL_PERIOD = "BILLING_CYCLE";
		public const string BILL_EXPIRY = "TIME_UNTIL";
		public const string BILL_EXPIRES_ON = "NEXT_BILL";

		/// <summary>
		/// These four keys pair an upper-case prefix with lower-case suffixes, unlike the
		/// all-capital keys above, so a case-sensitive comparison must keep that casing.
		/// </summary>
		public const string BILL_TEXT = "BILL_text";
		public const string BILL_IMAGE = "BILL_image";
		public const string BILL_TARGET = "BILL_target";
		public const string BILL_POPUP = "BILL_popup";

		public const string ERROR = "ERROR";

		public const string ErrorLoginInvalid = "Login Invalid";

        /// <summary>
        /// Starts with a space, as LOCATION_RANDOM_CUSTOM does, so any comparison against these
        /// texts must keep the leading space.
        /// </summary>
        public const string LOCATION_RANDOM = " Connect to a random server (not recommended)";

        public const string LOCATION_RANDOM_CUSTOM = " Connect to a random server (Custom)";

        public const string GROUP_FASTEST_SPEED = "Servers with the highest Speed Test score";

        public const string GROUP_GEO_CLOSEST = "10 closest servers based on geographic distance";

        /// <summary>
        /// Ends in a space, so the prefix followed by a title X reads "Random X".
        /// </summary>
        public const string ServerGroupTitlePrefix = "Random ";

        public const string TEXT_EVENT_FRONT = "{B9BC762C-3083-4e9b-8E57-141F3A1564C1}";

        public const string TEXT_EVENT_STOP_THREAD = "{F148AA7F-9422-4658-8C01-FFAF32713E20}";

		public const string TEXT_EVENT_CONNECT = "{93C2C51B-D14E-481b-9F14-095724D5A1CE}";

		public const string TEXT_EVENT_DISCONNECT = "{A5898661-2782-49e9-90AA-D59FD9F870E7}";

		public const string TEXT_EVENT_CHANGE_IP = "{97A2B948-4473-41a8-AC71-7BDEC86047FE}";

		public const string WaitHandlerOpenVpnProcessExited = "{C3E55CF2-446E-4f84-8A70-83D89BA174C3}";

        // file name constants
		public const string LOG_FILE_NAME = "ixrira.log";
		public const string PASSFILE_NAME = "proxyinfo.txt";

        // registry constants
		public const string REGKEY_APP_ROOT = @"Software\Nornevik\IXRIRA! Pro VPN";
		public const string REGKEY_SERVERS = "Servers";
		public const string REGVAL_SELECTED = "Selected";
		/// <summary>
		/// Internal, unlike its neighbours, so only this assembly can refer to this value name.
		/// </summary>
		internal const string REG_VAL_INSTALL_PATH = "InstallPath";
		public const string REG_VAL_VERSION = "Version";
		public const string REG_VAL_TRACE_ENABLED = "TraceEnabled";
        public const string REG_VAL_STATIC_DATA_FETCH_PERIOD = "StaticDataFetchPeriod";
        public const string REG_VAL_STATIC_DATA_ALLOWED_AGE = "StaticDataAllowedAge";

        public const string REG_VAL_INCLUDED_IN_SPEED_TEST = "IncludedInSpeedTest";

        public const string OPENVPN_EXE = "openvpn.exe";

        public const int MAX_RECONNECTS = 10;

        public const int LogLineCountMax = 3000;

        public const int MIN_IP_CYCLE_PERIOD = 30;

        /// <summary>
        /// Only a line feed with no carriage return, so text joined with it differs from
        /// Environment.NewLine on Windows.
        /// </summary>
        public const string LF = "\n";

        public static class FileNames
        {
            /// <summary>
            /// These are base names only. The extensions below carry no leading dot, so joining
            /// needs one: a base name N with ReportExtension gives N.log.
            /// </summary>
            public const string SpeedGuideTestReport = "IxriraSpeedTestReport";
            public const string ErrorReport = "IxriraErrorReport";
            public const string ConnectionReport = "IxriraConnectionReport";
            public const string IPHistoryReport = "IxriraIpHistory";
            public const string ReportExtension = "log";
            public const string TextFileExtension = "txt";
            public const string AppFileExtension = "app";

            public const string PppdProxy = "PPPDProxy";
        }

        public static class Urls
        {
            public const string HTTP = @"http://";
            public const string HTTPS = @"https://";

            #region Domain names

            /// <summary>
            /// A literal token, not a host. The URL templates below embed it where the host belongs
            /// and stay unusable until it is replaced.
            /// </summary>
            public const string DOMAIN_TO_BE_REPLACED = "DOMAIN_TO_BE_REPLACED";

            public const string DomainMainServerWhenConnected = "vpn.vpnprovider.example";

            public const string MAIN_SERVER = "account.vpnprovider.example";

            public const string DomainMainServer = "account.vpnprovider.example";
            #endregion

            /// <summary>
            /// Compile-time concatenation of the https prefix, the token and a path, so the host
            /// part of the result is the token itself.
            /// </summary>
            public const string URL_IPINFO_CITY = HTTPS + DOMAIN_TO_BE_REPLACED + "/json/";

            public const string URL_BILLING = HTTPS + DOMAIN_TO_BE_REPLACED + "/vpncontrol/accounts/info28";

            /// <summary>
            /// Built on DomainMainServer rather than the token, so this address is fixed and needs
            /// no substitution.
            /// </summary>
            public const string URL_FETCH_PPTP_PASSWORD = HTTPS + DomainMainServer + @"/pptpfetch/?ng=1";

            public const string URL_LOAD_BALANCING = HTTPS + DOMAIN_TO_BE_REPLACED + "/clientapi/json-gz/load";

            public const string URL_SERVERS_MAP_DOMAIN = @"https://cdn.vpnprovider.example/serversmap/";

            //URL to retrieve server pool.
            public const string URL_STATIC_DATA = HTTPS + DOMAIN_TO_BE_REPLACED + @"/clientapi/json-gz/all_osx";

            public const string LinkPasswordReminder = "https://" + DomainMainServerWhenConnected + "/vpncontrol/password";

            public const string LinkHelp = @"https://www.vpnprovider.example/help/";
            public const string KnowledgeBase = @"http://www.vpnprovider.example/vpn/go/kb/";
            public const string EmailSupport = @"http://vpn.vpnprovider.example/vpncontrol/support.html";
            public const string Chat = @"http://vpn.vpnprovider.example/vpncontrol/support.html";
            public const string Forums = @"http://forum.vpnprovider.example";
            public const string Help = @"http://www.vpnprovider.example/vpn/go/about";
            public const string AccountEdit = @"https://account.vpnprovider.example/vpncontrol/myaccounts";
            public const string Order = @"https://account.vpnprovider.example/vpncontrol/myaccounts/order";
        }

        public static class VpnClientNames
        {
            public const string OpenVpn = "OpenVPN";
            public const string Pptp = "PPTP";
        }

        public const int UpdateNotificationSuppressionDays = 5;
	}
}
