/*
 * Reads the operating system's name, version and machine architecture once, in the constructor,
 * from uname and the SystemVersion.plist file. It exposes them as read-only properties, along with
 * a platform tag derived from the architecture. It also wraps macOS application services: opening
 * a URL, quitting the app, finding files in the app bundle, running bundled scripts through
 * osascript, and building per-user data and log folders. The constructor throws VpnClientException
 * if uname fails or the plist is missing or lacks either key, so any instance that exists has all
 * four values set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Mono.Unix.Native;
using Nornevik.IXRIRA.ProVpn;
using Nornevik.OSX.Util;


namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class EnvironmentManager : QUALAREN.IEnvironmentManager
    {
        #region Fields

        /// <summary>
        /// The launcher executable for ScriptRun, which passes the script path as its first
        /// argument.
        /// </summary>
        private const string ScriptLauncher = "osascript";
        private const string OperatingSystemInfoFilePath = "/System/Library/CoreServices/SystemVersion.plist";

        private readonly string _operatingSystemName;
        private readonly string _operatingSystemVersion;
        private readonly string _operatingSystemArchitecture;
        /// <summary>
        /// Set to osx64 when the machine string contains "64" and osx32 otherwise; for example
        /// x86_64 gives osx64 and i386 gives osx32.
        /// </summary>
        private readonly string _platform;

        #endregion



        #region Constructor

        public EnvironmentManager()
        {
            // Initialize operating system services
            Utsname utsname;
            // uname fills utsname and returns 0 on success; any other value is put into the
            // exception message.
            int utsnameResult = Syscall.uname(out utsname);
            if (utsnameResult != 0)
                throw new QUALAREN.Exceptions.VpnClientException(String.Format("Syscall failed with error code \"{0}\".", utsnameResult));

            // SystemVersion.plist
            if (!File.Exists(OperatingSystemInfoFilePath))
                throw new QUALAREN.Exceptions.VpnClientException(String.Format("Operating system information file \"{0}\" does not exist.", OperatingSystemInfoFilePath));

            // The plist is loaded as a dictionary so the two product keys can be looked up.
            NSDictionary systemVersionPropertySet = new NSDictionary(OperatingSystemInfoFilePath);

            // Keys are converted to NSObject before lookup; a missing key yields null, which is
            // reported by name.
            NSObject productNameObject = systemVersionPropertySet.ObjectForKey("ProductName".ToNsObject());
            if (productNameObject == null)
                throw new QUALAREN.Exceptions.VpnClientException(String.Format("Operating system information file \"{0}\" does not contain \"{1}\" property.", OperatingSystemInfoFilePath, "ProductName"));

            NSObject productVersionObject = systemVersionPropertySet.ObjectForKey("ProductVersion".ToNsObject());
            if (productVersionObject == null)
                throw new QUALAREN.Exceptions.VpnClientException(String.Format("Operating system information file \"{0}\" does not contain \"{1}\" property.", OperatingSystemInfoFilePath, "ProductVersion"));

            // Get operating system name
            _operatingSystemName = productNameObject.ToString();

            // Get operating system version
            _operatingSystemVersion = productVersionObject.ToString();

            // Get operating system architecture
            _operatingSystemArchitecture = utsname.machine;

            // Get platform name
            _platform = (_operatingSystemArchitecture.Contains("64")) ? "osx64" : "osx32";
        }

        #endregion



        #region Implementation of IEnvironmentManager

        public string OperatingSystemName
        {
            get { return _operatingSystemName; }
        }

        public string OperatingSystemVersion
        {
            get { return _operatingSystemVersion; }

        }

        public string OperatingSystemArchitecture
        {
            get { return _operatingSystemArchitecture; }
        }

        public string Platform
        {
            get { return _platform; }
        }

        /// <summary>
        /// An explicit interface member, so it can only be called through IEnvironmentManager and
        /// not on the class itself.
        /// </summary>
        void QUALAREN.IEnvironmentManager.OpenLink(string url)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(url));
        }

        /// <summary>
        /// The type argument is empty, so fileName must include its extension; Cocoa's
        /// PathForResource returns null when the file is not in the given bundle subfolder.
        /// </summary>
        public static string ResourcePathGet(string fileName, string subPath)
        {
            return NSBundle.MainBundle.PathForResource(fileName, String.Empty, subPath, String.Empty);
        }


        /// <summary>
        /// Runs a bundled script through osascript and waits for it to exit without blocking the
        /// caller's thread; returns what the script printed.
        /// </summary>
        public static async Task<string> ScriptRun(string scriptName, params string[] args)
        {
            // ReSharper disable once LocalizableElement
            string scriptPath = ResourcePathGet(scriptName, "Scripts");

            // Stays empty if Process.Start returns no process.
            string output = string.Empty;

            // The script path and each argument are wrapped in double quotes, with backslashes
            // doubled first and quotes escaped after; a null becomes "". Example: a"b turns into "a\"b".
            string arguments = string.Join(" ", new[] { scriptPath }.Concat(args).Select(item => String.Format("\"{0}\"", (item ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""))));

            // UseShellExecute must be false for standard output and error to be redirected.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(ScriptLauncher)
            {
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // The using block disposes the process only after the awaited read and WaitForExit
            // have finished.
            using (Process process = Process.Start(processStartInfo))
            {
                // The script's result is its standard output, less the line end osascript adds.
                if (process != null)
                    await Task.Factory.StartNew(() => { process.BeginErrorReadLine(); output = process.StandardOutput.ReadToEnd().TrimEnd('\r', '\n'); process.WaitForExit(); });
            }

            return output;
        }

        public void AppExit()
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        /// <summary>
        /// Builds Application Support/CompanyName/ProductName under the user's folder and returns
        /// it, creating it first if absent.
        /// </summary>
        public string AppDataPathGet(QUALAREN.AppDataManagementType managementType)
        {
            string userApplicationSupportPath = FileManager.UserApplicationSupportPathGet();

            string path = Path.Combine(
                userApplicationSupportPath,
                QUALAREN.ServiceLocator.ApplicationInfo.CompanyName,
                QUALAREN.ServiceLocator.ApplicationInfo.ProductName);


            // Directory.CreateDirectory also creates any missing parent, such as the company
            // folder.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Returns the user's log folder joined with the product name, created if absent; no file
        /// name is appended.
        /// </summary>
        public string LogLocalPathGet()
        {
            string userLogPath = FileManager.UserLogPathGet();

            string logFilePath = Path.Combine(userLogPath, QUALAREN.ServiceLocator.ApplicationInfo.ProductName);

            if (!Directory.Exists(logFilePath))
                Directory.CreateDirectory(logFilePath);

            return logFilePath;
        }

        #endregion
    }
}
