/*
 * Application holds an application's full path, its name taken from that path, its process name
 * and process path, and a settable enabled flag. It also acts as its own equality comparer,
 * matching instances by name alone.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QUALAREN.DataTypes
{
    public class Application : IEqualityComparer<Application>
    {
        private readonly string _name;
        private readonly string _fullPath;
        private readonly string _processName;
        private readonly string _fullPathToProcess;

        public Application(string fullPath, string processName, string fullPathToProcess)
        {
            if (fullPath  == null)
                throw new ArgumentNullException("fullPath");

            if (processName == null)
                throw new ArgumentNullException("processName");

            if (fullPathToProcess == null)
                throw new ArgumentNullException("fullPathToProcess");

            _fullPath = fullPath;
            // The name is the file name without its extension, so a path ending in
            // "\Apps\browser.exe" gives "browser".
            _name = Path.GetFileNameWithoutExtension(_fullPath);
            _processName = processName;
            _fullPathToProcess = fullPathToProcess;
            // Every new application starts disabled until a caller sets IsEnabled.
            IsEnabled = false;
        }

        public string Name
        {
            get { return _name; }
        }

        public string FullPath
        {
            get { return _fullPath; }
        }

        public string ProcessName
        {
            get { return _processName; }
        }

        public string FullPathToProcess
        {
            get { return _fullPathToProcess; }
        }

        public bool IsEnabled { get; set; }

        public bool Equals(Application x, Application y)
        {
            // The match is case-sensitive and ignores full path, process name and enabled state.
            return x.Name.Equals(y.Name);
        }

        public int GetHashCode(Application obj)
        {
            // The hash uses the name so that it agrees with Equals.
            return obj.Name.GetHashCode();
        }
    }
}
