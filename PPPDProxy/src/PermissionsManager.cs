/*
 * Switches the real user and group IDs of the process through libc setuid and setgid. The static
 * constructor records the IDs in force when the class is first used, so that PermissionsRestore
 * can return to them later. PermissionsSet changes the group before the user and throws with errno
 * when either call fails.
 */
using System.Runtime.InteropServices;
using System;

namespace PPPDProxy
{
	public static class PermissionsManager
	{
		public static int UIDRoot = 0;
		public static int GIDWheel = 0;

		static int _uidOriginal;
		static int _gidOriginal;

		[DllImport("libc", SetLastError = true)]
		public static extern int setgid(int gid);
		[DllImport("libc", SetLastError = true)]
		public static extern int getgid();
		[DllImport("libc", SetLastError = true)]
		public static extern int getegid();

		[DllImport("libc", SetLastError = true)]
		public static extern int setuid(int uid);
		[DllImport("libc", SetLastError = true)]
		public static extern int getuid();
		[DllImport("libc", SetLastError = true)]
		public static extern int geteuid();

		static PermissionsManager()
		{
			PermissionsSave();
		}

		public static void PermissionsSave()
		{
			_uidOriginal = getuid();
			_gidOriginal = getgid();
		}

		/// <summary>
		/// The group goes first, because once the user ID is no longer root, setgid to another
		/// group would be refused.
		/// </summary>
		public static void PermissionsSet(int uid, int gid)
		{
			SetGroupID(gid);
			SetUserID(uid);
		}

		public static void PermissionsRestore()
		{
			PermissionsSet(_uidOriginal, _gidOriginal);
		}

		static void SetUserID(int uid)
		{
			int returnCode = setuid(uid); 

			if (returnCode != 0)
			{
				// GetLastWin32Error returns errno here because the import sets SetLastError to
				// true.
				throw new Exception("setuid() failed with error "+ Marshal.GetLastWin32Error() );
			}
		}

		static void SetGroupID(int gid)
		{
			int returnCode = setgid(gid); 

			if (returnCode != 0)
			{
				throw new Exception("setgid() failed with error " + Marshal.GetLastWin32Error());
			}
		}

		static void CurrentPermissionsPrint()
		{
			Logger.WriteLine("Current permissions: uid: " + getuid().ToString() + " euid: " + geteuid().ToString() + " gid: " + getgid().ToString() + " egid: " + getegid().ToString());
		}
	}
}
