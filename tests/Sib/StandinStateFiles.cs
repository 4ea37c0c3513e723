using System;
using System.Collections.Generic;
using System.IO;

namespace Nornevik.Tests.Sib
{
    /// <summary>
    /// Empties the SIB stand-ins' state files (loaded kexts, firewalled paths, socket filter per
    /// process) for a test and puts back what they held when disposed.
    /// </summary>
    public sealed class StandinStateFiles : IDisposable
    {
        public const string Folder = "/var/lib/macos-standin";
        readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        /// <summary>The files are the machine's: tests of other collections that use them wait their turn.</summary>
        static readonly System.Threading.SemaphoreSlim _turn = new System.Threading.SemaphoreSlim(1, 1);

        public StandinStateFiles()
        {
            _turn.Wait(TimeSpan.FromMinutes(10));
            foreach (string name in new[] { "kexts", "sib-firewall", "appfirewall-controller" })
            {
                string path = Path.Combine(Folder, name);
                _saved[path] = File.Exists(path) ? File.ReadAllText(path) : null;
                File.WriteAllText(path, string.Empty);
            }
        }

        public static string[] Lines(string name)
        {
            return File.ReadAllLines(Path.Combine(Folder, name));
        }

        public void Dispose()
        {
            foreach (var saved in _saved)
            {
                if (saved.Value == null)
                    File.Delete(saved.Key);
                else
                    File.WriteAllText(saved.Key, saved.Value);
            }
            _turn.Release();
        }
    }
}
