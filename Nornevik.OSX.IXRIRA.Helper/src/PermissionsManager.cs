/*
 * Changes the real user and group IDs of the running process through libc setuid and setgid, so
 * child processes started afterwards inherit them. The static constructor records the IDs in force
 * when the class is first touched, and PermissionsRestore later reapplies them. PermissionsSet
 * prints the IDs before and after each change and throws if either call returns nonzero.
 */
using System;
using System.Runtime.InteropServices;

namespace Nornevik.OSX.IXRIRA.Helper {
    public static class PermissionsManager {
        /// <summary>
        /// Both targets are 0. They are public and writable, so any caller can change what later
        /// PermissionsSet calls apply.
        /// </summary>
        public static int UIDRoot = 0;
        public static int GIDWheel = 0;
        private static int _uidOriginal;
        private static int _gidOriginal;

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

        /// <summary>
        /// The explicit static constructor runs on first access to any member, so the originals are
        /// captured before the first switch to root.
        /// </summary>
        static PermissionsManager() {
            PermissionsSave();
        }

        public static void PermissionsSave() {
            _uidOriginal = getuid();
            _gidOriginal = getgid();
        }

        public static void PermissionsSet(int uid, int gid) {
            Console.WriteLine("{0}.SetPermissions()", nameof(PermissionsManager));
            CurrentPermissionsPrint();

            // The group is changed first, because once the uid leaves root the process may no
            // longer be allowed to change its group.
            SetGroupID(gid);
            SetUserID(uid);

            CurrentPermissionsPrint();
        }

        public static void PermissionsRestore() {
            PermissionsSet(_uidOriginal, _gidOriginal);
        }

        private static void SetUserID(int uid) {
            int r = setuid(uid);
            if (r != 0) {
                // GetLastWin32Error returns the errno that the runtime saved because these imports
                // set SetLastError.
                throw new Exception("setuid() failed with error " + Marshal.GetLastWin32Error());
            }
        }

        private static void SetGroupID(int gid) {
            int r = setgid(gid);
            if (r != 0) {
                throw new Exception("setgid() failed with error " + Marshal.GetLastWin32Error());
            }
        }

        private static void CurrentPermissionsPrint() {
            Console.WriteLine("Current permissions: uid: " + getuid() + " euid: " + geteuid() + " gid: " + getgid() + " egid: " + getegid());
        }
    }
}
