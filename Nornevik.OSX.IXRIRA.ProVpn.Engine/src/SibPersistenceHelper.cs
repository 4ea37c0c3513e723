/*
 * Saves the application list as a single settings string and reads it back. Each application is
 * four colon-separated fields: bundle path, process name, process path, and "1" or "0" for
 * enabled. Entries are joined by "::".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using QUALAREN;
using QUALAREN.DataTypes;
using QUALAREN.Managers;
using ELDERIA;

namespace Nornevik.OSX.IXRIRA.ProVpn.Engine
{
	public class SibPersistenceHelper : ISibPersistenceHelper
	{
		public static readonly char SeparatorApplicationString = ':';
		private readonly ISettingsProvider _settingsProvider;

	    public SibPersistenceHelper(ISettingsProvider settingsProvider)
		{
			if (settingsProvider == null)
			{
				throw new ArgumentNullException ("settingsProvider");
			}

			_settingsProvider = settingsProvider;
		}

		public ReadOnlyCollection<Application> ApplicationsLoad()
		{
			var applications = new List<Application> ();
			// Splitting on "::" and dropping empty pieces makes an empty setting load as an empty
			// collection.
			var appEntries = _settingsProvider.IPBindApplications.Split (new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

			foreach (var appEntry in appEntries)
			{
				var parts = appEntry.Split (SeparatorApplicationString);

				// Entries that do not split into exactly four fields are skipped without error, so
				// "a:b:c:1" loads and "a:b:c" does not.
				if (parts.Length == 4)
				{
					var item = new Application (parts [0], parts [1], parts [2]) {
						IsEnabled = !string.IsNullOrEmpty (parts [3]) && parts [3] == "1"
					};
					applications.Add (item);
				}
			}

			return applications.ToReadOnly ();
		}

		public void ApplicationsSave(ReadOnlyCollection<Application> applications)
		{
			var applicationsBuilder = new StringBuilder ();

			foreach (Application application in applications)
			{
				// This puts the separator before every entry except the first.
				if (applicationsBuilder.ToString ().Length > 0)
				{
					applicationsBuilder.Append ("::");
				}

				applicationsBuilder.AppendFormat ("{0}:{1}:{2}:{3}", application.FullPath, application.ProcessName, application.FullPathToProcess, application.IsEnabled ? "1" : "0");
			}

			_settingsProvider.IPBindApplications = applicationsBuilder.ToString ();
		}

	}
}
