/*
 * Switches SIB on and off by coordinating a socket-filter manager, built from the given bundle,
 * with an application firewall manager. Enabling loads the socket filter first. It then enables
 * the firewall for each application's process path, then the socket filter for each process name.
 * If either later step fails, what was done so far is rolled back and SIBException is thrown.
 * Disabling stops the firewall, then unloads the filter. ApplicationRangeSibEnableAsync toggles a
 * subset of applications without loading or unloading the filter, and updates each one's
 * IsEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QUALAREN;
using QUALAREN.DataTypes;
using QUALAREN.Managers;
using MonoMac.Foundation;

namespace Nornevik.OSX.IXRIRA.ProVpn.Engine
{
	public class SibManagerCore : ISibManagerCore
	{
		private readonly SibSocketFilterManager _sibSocketFilterManager;
		private readonly SibApplicationFirewallManager _sibApplicationFirewallManager;

	    public SibManagerCore(NSBundle bundle)
		{
	        _sibSocketFilterManager = new SibSocketFilterManager(bundle);
			_sibApplicationFirewallManager = new SibApplicationFirewallManager();
		}

		#region Public methods

		public async Task SibEnableAsync(Application[] applications)
		{		
			if (applications == null)
			{
				throw new ArgumentNullException ("applications");
			}
			
			await _sibSocketFilterManager.SIBKextLoadAsync();

            // With an empty array only the filter is loaded, so no firewall or per-process step
            // runs and no rollback can happen.
            if (applications.Length > 0)
            {
				var processPathsForApplications = applications.Select (a => a.FullPathToProcess).ToArray ();

				var success = await _sibApplicationFirewallManager.EnableFirewallForApplicationsAsyncTry (processPathsForApplications);

				if (!success)
				{
					ServiceLocator.ClientLogger.WriteLine ("Rolling back...");
					// Only the firewall step has failed at this point, so only the filter load is
					// undone.
					await _sibSocketFilterManager.SIBKextUnloadAsync();
					throw new SIBException ("Failed to enable SIB");
				}

				var processNamesForApplications = applications.Select (a => a.ProcessName).ToArray ();
				success = await ApplicationsSocketFilterEnableAsyncTry (processNamesForApplications);

				if (!success)
				{
					ServiceLocator.ClientLogger.WriteLine ("Rolling back...");
					await _sibSocketFilterManager.SIBKextUnloadAsync();
					// The firewall step succeeded here, so both earlier steps are undone: filter
					// first, then firewall.
					await _sibApplicationFirewallManager.DisableFirewallAsync();
					throw new SIBException ("Failed to enable SIB");
				}
			}
		}

		public async Task SibDisableAsync()
		{
			await _sibApplicationFirewallManager.DisableFirewallAsync();
			await _sibSocketFilterManager.SIBKextUnloadAsync();
		}

		public async Task ApplicationRangeSibEnableAsync(bool enable, Application[] applications)
		{		
			if (applications == null)
			{
				throw new ArgumentNullException ("applications");
			}

			// The firewall is switched for all paths in one call before the loop. An exception in
			// the loop leaves earlier applications switched and their IsEnabled updated, and later
			// ones untouched.
			await _sibApplicationFirewallManager.EnableFirewallForApplicationsAsync (enable, applications.Select (item => item.FullPathToProcess));
			foreach (var application in applications)
			{
				await _sibSocketFilterManager.ApplicationSocketFilterEnableAsync (application.ProcessName, enable);
				application.IsEnabled = enable;
			}
		}

		#endregion

		#region Private methods

		private async Task<bool> ApplicationsSocketFilterEnableAsyncTry (IEnumerable<string> processNameCollection)
		{
			bool result = true;

			try
			{
				await ApplicationsSocketFilterEnableAsync(processNameCollection);
			}
			catch (SIBKextControllerException e)
			{
				// Only SIBKextControllerException becomes a false result, and any other exception
				// propagates.
				result = false;
				ServiceLocator.ClientLogger.WriteLine("Enabling SIB for applications failed. Reason: " + e.Message);
			}

			return result;
		}

		private async Task ApplicationsSocketFilterEnableAsync(IEnumerable<string> processNameCollection)
		{
			// Names are enabled one at a time, and the first failure stops the loop with earlier
			// ones still enabled.
			foreach (string processName in processNameCollection)
			{
				await _sibSocketFilterManager.ApplicationSocketFilterEnableAsync(processName, true);
			}
		}
		#endregion
	}
}
