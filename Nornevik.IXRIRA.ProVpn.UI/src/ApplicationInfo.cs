/*
 * Gathers the application's identity once, at construction. It logs the raw process arguments,
 * parses them into an ApplicationArgs, and reads the display name and short version string from
 * the main bundle's Info.plist dictionary. The properties then return these cached values. The
 * company name is a fixed literal.
 */
using System.Linq;
using MonoMac.Foundation;
using QUALAREN;
using ELDERIA;
using UTIL = ELDERIA;


namespace Nornevik.IXRIRA.ProVpn.UI
{
    class ApplicationInfo : IApplicationInfo
    {
        #region -- Fields declaration -------------------------------

        private readonly IApplicationArgs _arguments;

        private readonly string _productName;
        private readonly string _productVersion;

        #endregion

        #region -- Life cycle interface -----------------------------

        public ApplicationInfo()
        {
            // Each argument is wrapped in double quotes before the join, so an empty argument or
            // one containing spaces stays visible in the log; for example, ["a b", ""] logs "a b",
            // "".
            Logger.WriteLine(DebugSink.Local, "Arguments: {0}", string.Join(", ", NSProcessInfo.ProcessInfo.Arguments.Select(item => string.Format(@"""{0}""", item))));
            // The whole argument array is passed in. Its first entry is the executable path, which
            // is only ever compared against the switch.
            _arguments = new ApplicationArgs(NSProcessInfo.ProcessInfo.Arguments);

            _productName = InfoGet("CFBundleDisplayName");
            _productVersion = InfoGet("CFBundleShortVersionString");
        }

        #endregion

        #region -- Interface IApplicationInfo -----------------------

        public IApplicationArgs Arguments { get { return _arguments; } }


        public string CompanyName { get { return "Nornevik"; } }

        public string ProductName { get { return _productName; } }

        public string ProductVersion { get { return _productVersion; } }

        #endregion

        #region -- Private methods ----------------------------------

        private string InfoGet(
            string key)
        {
            // Indexes the Info dictionary with the key converted to an NSObject, then casts the
            // entry to NSString before turning it into a managed string.
            var value = (NSString)NSBundle.MainBundle.InfoDictionary[key.ToNsObject()];
            return value.ToObject();
        }

        #endregion
    }
}
