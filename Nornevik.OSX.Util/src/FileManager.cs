/*
 * Resolves standard macOS folder paths through NSSearchPath and the main bundle, and locates
 * applications by name or by bundle identifier. Each folder lookup takes the first expanded path
 * for the requested domain and throws InvalidOperationException when none comes back. Lookup by
 * name asks NSWorkspace first and falls back to a Spotlight search run through mdfind via
 * ShellCommand. Lookup by bundle identifier runs mdfind through ProcessHelper on a pool thread.
 * Nothing here holds state between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MonoMac.AppKit;
using MonoMac.Foundation;
using ELDERIA;

namespace Nornevik.OSX.Util
{
    public static class FileManager
    {
        public static string SystemApplicationsDirectory
        {
            get
            {
                // Passing true expands a leading tilde, so the caller gets an absolute path. Only
                // the first entry is used, and an empty array yields null.
                string searchPath =
                    NSSearchPath.GetDirectories(
                        NSSearchPathDirectory.ApplicationDirectory,
                        NSSearchPathDomain.System,
                        true).FirstOrDefault();

                if (searchPath == null)
                {
                    throw new InvalidOperationException("Cannot retrieve applications directory path.");
                }

                return searchPath;
            }
        }

        public static string UserApplicationSupportPathGet()
        {
            string searchPath =
                NSSearchPath.GetDirectories(
                    NSSearchPathDirectory.ApplicationSupportDirectory,
                    NSSearchPathDomain.User,
                    true).FirstOrDefault();

            if (searchPath == null)
            {
                throw new InvalidOperationException("Cannot retrieve application support directory path.");
            }

            return searchPath;
        }

        public static string UserDocumentsPathGet()
        {
            string searchPath =
                NSSearchPath.GetDirectories(
                    NSSearchPathDirectory.DocumentDirectory,
                    NSSearchPathDomain.User,
                    true).FirstOrDefault();


            if (searchPath == null)
            {
                throw new InvalidOperationException("Cannot retrieve documents directory path.");
            }

            return searchPath;
        }

        public static string UserLogPathGet()
        {
            string userLibraryPath = UserLibraryPathGet();

            // The log folder is built from the user's Library folder, so it throws the same
            // exception when that lookup fails.
            return Path.Combine(userLibraryPath, "Logs");
        }


        public static string MainBundleResourcePathGet()
        {
            return NSBundle.MainBundle.ResourcePath;
        }


        public static string MainBundlePathGet()
        {
            return NSBundle.MainBundle.BundlePath;
        }

        /// <summary>
        /// Executes "mdfind kMDItemFSName == "kMDItemFSName"".
        /// Returns the first path if returned value is a multi-line string (multiple entries found when searching).
        /// </summary>
        public static async Task<string> FilePathFromMdfindGet(string kMDItemFSName)
        {
            string result = string.Empty;

            if (kMDItemFSName == null)
            {
                throw new ArgumentNullException("kMDItemFSName");
            }

            if (kMDItemFSName.Length == 0)
            {
                throw new ArgumentException("kMDItemFSName is an empty string");
            }

            var c = new ShellCommand();
            const string command = "/usr/bin/mdfind";
            //  "kMDItemFSName == '*.app'"
            var escapedName = kMDItemFSName.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "'\\''");
            // The name is escaped before formatting: backslashes are doubled, double quotes get a
            // backslash, and each single quote becomes '\'' so it can sit inside the outer single
            // quotes. For a'b the arguments become kMDItemFSName == '"a'\''b"'.
            var args = string.Format("kMDItemFSName == '\"{0}\"'", escapedName);
            var multiLineString = await c.ExecuteAsync(command, args);
            // if multiple entries were found when searching,
            // use only the first path
            result = StringHelper.FirstLineGet(multiLineString);

            // check if returned string looks like a valid file path
            try
            {
                // Path.GetFullPath serves only as a check here. If it throws for any reason, an
                // empty result among them, the method returns an empty string instead of the
                // mdfind text.
                Path.GetFullPath(result);
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }

        public static Task<string> AppFullPathFromAppBundleIdGet(string appBundleId)
        {
            return Task.Run(() =>
           {
               string path = string.Empty;
               // mdfind kMDItemCFBundleIdentifier == 'com.example.app'
               var listPath = ProcessHelper.ProcessOutputGet("mdfind", string.Format("kMDItemCFBundleIdentifier = {0}", appBundleId));
               var resultList = listPath.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
               if (resultList.Length == 1)
               {
                   path = resultList[0];
               }
               else if (resultList.Length > 1)
               {
                   // choose the result starting with...
                   path = resultList[0];
                   // With several matches, the first one starting with /Applications wins, and if
                   // none does the first line is kept. For ["/Volumes/Backup/Foo.app",
                   // "/Applications/Foo.app"] the second is returned.
                   foreach (var candidate in resultList)
                   {
                       if (candidate.StartsWith("/Applications"))
                       {
                           path = candidate;
                           break;
                       }
                   }
               }
               return path;
           });
        }

        public static async Task<string> AppFullPathFromAppNameGet(string appName)
        {
            string result;
            var workSpace = NSWorkspace.SharedWorkspace; // MonoMac.AppKit.NSWorkspace.SharedWorkspace;
            if (workSpace == null)
            {
                throw new NullReferenceException("NSWorkspace.SharedWorkspace");
            }
            // FullPathForApplication takes the name without .app. A null or empty answer sends the
            // search to mdfind with ".app" appended, so "Foo" is searched as "Foo.app".
            result = workSpace.FullPathForApplication(appName); // appName: name without extension finished by .app
            if (string.IsNullOrEmpty(result))
            {
                result = await FileManager.FilePathFromMdfindGet(appName + ".app");
            }
            return result;
        }

        /// <summary>
        /// This private lookup backs UserLogPathGet and throws in the same way as the public folder
        /// lookups.
        /// </summary>
        static string UserLibraryPathGet()
        {
            string searchPath =
                NSSearchPath.GetDirectories(
                    NSSearchPathDirectory.LibraryDirectory,
                    NSSearchPathDomain.User,
                    true).FirstOrDefault();

            if (searchPath == null)
            {
                throw new InvalidOperationException("Cannot retrieve path to user's Library folder.");
            }

            return searchPath;
        }
    }
}
