/*
 * Manages a socket-filter kernel extension and per-process filtering, delegating every action to a
 * SibProcessManager built from the supplied bundle. Loading is a single attempt. Unloading retries
 * only when the extension reports it is busy, and it never rethrows. Enabling or disabling a
 * process first validates the name and requires the extension to be loaded.
 */
using System;
using System.Threading.Tasks;
using QUALAREN.Managers;
using MonoMac.Foundation;
using Nornevik.OSX.Util;
using ELDERIA;


namespace Nornevik.OSX.IXRIRA.ProVpn.Engine
{
	public class SibSocketFilterManager
	{
		readonly SibProcessManager _sibProcessManager;

		public SibSocketFilterManager(NSBundle bundle)
		{
			_sibProcessManager = new SibProcessManager(bundle);
		}

		public async Task SIBKextLoadAsync()
		{
			await _sibProcessManager.KextLoadAsync(KextActionType.Load);
		}

		public async Task SIBKextUnloadAsync()
		{
			// This allows at most two attempts. retryCount starts at 1, becomes 2 after the first
			// busy failure and 3 after the second, which ends the loop. Every failure is
			// swallowed, so the method completes even if the extension is still loaded.
			bool retry = true;
			int retryCount = 1;

			do
			{
				try
				{
					await _sibProcessManager.KextLoadAsync(KextActionType.Unload);

					retry = false;
				}
				catch (SIBKextBusyException ex)
				{
					Logger.WriteLine(DebugSink.Internal, string.Format("SIBProcessManager.KextUnloadAsync() (attempt #{0}) failed. Error message: {1}", retryCount, ex.Message));

					retryCount++;
				}
				catch (SIBKextException ex)
				{
					Logger.WriteLine(DebugSink.Internal, string.Format("SIBProcessManager.KextUnloadAsync() (attempt #{0}) failed. Error code: {1}", retryCount, ex.ErrorCode));

					retry = false;
				}
				catch
				{
					retry = false;
				}

			} while (retry && retryCount <= 2);
		}

		public async Task ApplicationSocketFilterEnableAsync (string processName, bool enable)
		{
			if (processName == null)
				throw new ArgumentNullException("processName");
			if (processName.Length == 0)
				throw new ArgumentException("processName is an empty string");

			// The argument checks run first, so a null name raises ArgumentNullException even when
			// the extension is not loaded.
			if (!_sibProcessManager.IsKextLoaded)
				throw new Exception("Secure IP Bind kext not loaded");

            await _sibProcessManager.EnableProcess(processName, enable);
		}
	}
}
