/*
 * Looks up installed browsers and turns an app bundle path into an Application record: bundle
 * path, the process name to act on, and that process's executable path. InstalledBrowsersGet
 * resolves each of four fixed bundle identifiers to an install path, skips any it cannot find, and
 * passes each found path to ApplicationFromPathGet. That method reads the bundle's executable name
 * and path. When the executable is Safari's, it swaps both for a fixed WebKit networking process.
 * A path that cannot be opened as a bundle raises ApplicationHelperInvalidBundlePathException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QUALAREN.DataTypes;
using QUALAREN.Managers;
using MonoMac.Foundation;
using ELDERIA;
using Nornevik.OSX.Util;

namespace Nornevik.OSX.IXRIRA.ProVpn.Engine
{
	public class ApplicationHelper : IApplicationHelper
	{
		private const string SafariNetworkingProcessName = "com.apple.WebKit";
		private const string SAFARI = "safari";
		private const string BundleIDFirefox = "org.mozilla.firefox";
		private const string BundleIDGoogleChrome = "com.google.Chrome";
		private const string BundleIDSafari = "com.apple.Safari";
		private const string BundleIDOpera = "com.operasoftware.Opera";
		/// <summary>
		/// The order here sets the order of the array that InstalledBrowsersGet returns.
		/// </summary>
		private readonly string[] BundleIdentifiers = { BundleIDFirefox, BundleIDGoogleChrome, BundleIDSafari, BundleIDOpera };

		public ApplicationHelper ()
		{
		}

		public async Task<Application[]> InstalledBrowsersGet()
		{
			var applications = new List<Application> ();

			foreach (var browserBundleId in BundleIdentifiers)
			{
				// Lookups run one after another. A null or empty path means the browser is not
				// installed, and it is left out.
				var appFullPath = await FileManager.AppFullPathFromAppBundleIdGet (browserBundleId);

				if (string.IsNullOrEmpty (appFullPath)) continue;
	
				var browser = ApplicationFromPathGet (appFullPath);
				applications.Add (browser);
			}

			return applications.ToArray ();
		}

		public Application ApplicationFromPathGet(string appFullPath)
		{
			if (appFullPath == null)
			{
				throw new ArgumentNullException ("appFullPath");
			}

			if (appFullPath.Length == 0)
			{
				throw new ArgumentException ("Application path is an empty string");
			}

			NSBundle bundle;

			try
			{
				// Any exception from the bundle constructor is replaced by one that carries the
				// path.
				bundle = new NSBundle (appFullPath);
			}
			catch (Exception)
			{
				throw new ApplicationHelperInvalidBundlePathException (appFullPath);
			}

			// The name is compared case-insensitively, so an executable named "Safari" becomes the
			// WebKit process name.
			var applicationName = ActualNetworkingProcessNameGet (bundle.InfoDictionary ["CFBundleExecutable"].ToString ());
			var fullpath = CorrectProcessPathGet (applicationName, bundle.ExecutablePath);

			Logger.WriteLine (DebugSink.SibManager_BasicDebug, "Application(): " + appFullPath + ", " + applicationName + ", " + fullpath);

			return new Application (appFullPath, applicationName, fullpath);
		}

		private string ActualNetworkingProcessNameGet(string applicationName)
		{
			// A null or empty name yields null, which CorrectProcessPathGet then turns into a null
			// path.
			if (string.IsNullOrEmpty (applicationName)) return null;

			return applicationName.ToLower ().Equals (SAFARI) ? SafariNetworkingProcessName : applicationName;
		}

		private string CorrectProcessPathGet(string processName, string bundleProcessPath)
		{
			if (string.IsNullOrEmpty (processName)) return null;

			// Only an exact match on the WebKit name, as produced by
			// ActualNetworkingProcessNameGet, gets the fixed networking-service path. Every other
			// process keeps the bundle's own executable path.
			return processName.Equals (SafariNetworkingProcessName) 
				? "/System/Library/StagedFrameworks/Safari/WebKit.framework/Versions/A/XPCServices/com.apple.WebKit.Networking.xpc/Contents/MacOS/com.apple.WebKit.Networking" : bundleProcessPath;
		}

	}

	public class ApplicationHelperInvalidBundlePathException : Exception
	{
		public ApplicationHelperInvalidBundlePathException(string path) : base(string.Format("Path {0} is not a valid bundle path.", path))
		{
			Path = path;

		}

		public string Path {get; private set; }
	}
}
