/*
 * Tests secure IP binding end to end. Turning it on loads the AppFirewall kext, and applications
 * are added, enabled, disabled and removed. The effects are read from kextstat output and from the
 * firewall and socket filter state files. IPBindApplications carries the list from one engine
 * instance to the next, and its colon-separated format is checked on its own. SibManagerCore is
 * shown undoing earlier steps when a later step fails, and the helper program is run directly for
 * its kext and firewall commands. The constructor and Dispose bracket every test: the state files
 * are emptied and later restored, and the two settings are saved, cleared and put back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ELDERIA;
using MonoMac.Foundation;
using Nornevik.OSX.IXRIRA.ProVpn.Engine;
using Nornevik.Tests.Engine;
using Nornevik.Tests.Programs;
using QUALAREN;
using QUALAREN.DataTypes;
using QUALAREN.Managers;
using QUALAREN.Properties;
using QUALAREN.Services;
using Xunit;

namespace Nornevik.Tests.Sib
{
    /// <summary>
    /// Secure IP binding through the engine built as the UI builds it (Nornevik.OSX.IXRIRA.ProVpn.Engine's SibManagerCore,
    /// SibPersistenceHelper and ApplicationHelper), against the macOS stand-ins. Each test starts
    /// from empty stand-in state files and puts back what was there, and the settings it changes.
    /// </summary>
    [Collection("Engine")]
    public class SibServiceTests : IDisposable
    {
        /// <summary>
        /// The kext's bundle identifier; kextstat output is searched for it to tell whether the
        /// kext is loaded.
        /// </summary>
        const string KextId = "com.Nornevik.AppFirewall";
        /// <summary>
        /// Field initializers run before the constructor body, so the state files are emptied, and
        /// the shared turn taken, before any setting is touched.
        /// </summary>
        readonly StandinStateFiles _state = new StandinStateFiles();
        /// <summary>
        /// Read before the constructor clears them, so Dispose can restore the values the test
        /// found.
        /// </summary>
        readonly string _ipBindApplicationsSaved = Settings.Default.IPBindApplications;
        readonly bool _isSibEnabledSaved = Settings.Default.IsSIBEnabled;
        /// <summary>
        /// Dispose deletes each listed folder recursively; tests add the folders they create
        /// outside the temp folder.
        /// </summary>
        readonly List<string> _folders = new List<string>();
        readonly string _folder = Directory.CreateTempSubdirectory("sib").FullName;

        public SibServiceTests()
        {
            EngineEnvironment.Ensure();
            // The list and the enabled flag start empty, so an engine created in a test loads no
            // applications and starts with binding off.
            Settings.Default.IPBindApplications = string.Empty;
            Settings.Default.IsSIBEnabled = false;
            _folders.Add(_folder);
        }

        public void Dispose()
        {
            // Restoring the state files also releases the turn, so the next test that uses them
            // can start.
            _state.Dispose();
            Settings.Default.IPBindApplications = _ipBindApplicationsSaved;
            Settings.Default.IsSIBEnabled = _isSibEnabledSaved;
            // Folders already gone are skipped: if the test created ~/Applications, it is deleted
            // before the bundles listed after it.
            foreach (string folder in _folders.Where(Directory.Exists))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// A folder laid out as a macOS application: Contents/Info.plist and its executable.
        /// </summary>
        internal static string AppBundleCreate(string folder, string name, string bundleId)
        {
            // Tool becomes Tool.app/Contents/MacOS/tool, an empty file that Info.plist names as
            // CFBundleExecutable.
            string app = Path.Combine(folder, name + ".app");
            Directory.CreateDirectory(Path.Combine(app, "Contents", "MacOS"));
            File.WriteAllText(Path.Combine(app, "Contents", "MacOS", name.ToLower()), string.Empty);
            File.WriteAllText(Path.Combine(app, "Contents", "Info.plist"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>"
                + "<key>CFBundleExecutable</key><string>" + name.ToLower() + "</string>"
                + "<key>CFBundleIdentifier</key><string>" + bundleId + "</string></dict></plist>");
            return app;
        }

        static string Kextstat()
        {
            return ProcessHelper.ProcessOutputGet("/usr/sbin/kextstat", string.Empty);
        }

        internal static string Executable(string app)
        {
            // Rebuilds the path AppBundleCreate writes: /t/Tool.app gives
            // /t/Tool.app/Contents/MacOS/tool.
            return Path.Combine(app, "Contents", "MacOS", Path.GetFileNameWithoutExtension(app).ToLower());
        }

        [Fact]
        public async Task OnAddBrowsersEnableDisableRemoveOff_ListKeptAcrossEngineRestart()
        {
            // Fake browsers where mdfind looks (~/Applications); Chrome and Opera are not there.
            string applications = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Applications");
            // ~/Applications is deleted afterwards only if this test created it.
            if (!Directory.Exists(applications))
                _folders.Add(applications);
            string firefox = AppBundleCreate(applications, "Firefox", "org.mozilla.firefox");
            string safari = AppBundleCreate(applications, "Safari", "com.apple.Safari");
            _folders.Add(firefox);
            _folders.Add(safari);
            string tool = AppBundleCreate(_folder, "Tool", "com.example.tool");

            var manager = EngineEnvironment.ManagerCreate();
            ISibService sib = manager.SIBService;
            // The constructor cleared IPBindApplications, so a new engine starts with an empty
            // list.
            Assert.Empty(sib.Applications);

            await sib.SibStatusChangeAsync(true);
            Assert.True(sib.IsSIBEnabled);
            Assert.True(Settings.Default.IsSIBEnabled);
            Assert.Contains(KextId, Kextstat());

            sib.ApplicationAdd(tool);
            // Adding the same bundle again throws instead of making a duplicate entry.
            Assert.Throws<SIBProcessAlreadyAddedException>(() => sib.ApplicationAdd(tool));
            await sib.DefaultApplicationsAdd();
            // The bundle added by hand comes first, and the defaults are appended after it.
            Assert.Equal(new[] { "Tool", "Firefox", "Safari" }, sib.Applications.Select(a => a.Name));
            Assert.Equal(new[] { "tool", "firefox", "com.apple.WebKit" }, sib.Applications.Select(a => a.ProcessName));
            Assert.Equal(Executable(tool), sib.Applications[0].FullPathToProcess);
            // The third entry's process path is not built like the others, so it is read back for
            // the later checks.
            string safariProcessPath = sib.Applications[2].FullPathToProcess;

            await sib.SIBEnableApplicationRange(true, sib.Applications.ToArray());
            // The firewall file lists one enabled executable path per line; the socket filter file
            // has one line per process name, a tab, then 1 for enabled.
            Assert.Equal(new[] { Executable(tool), Executable(firefox), safariProcessPath }, StandinStateFiles.Lines("sib-firewall"));
            Assert.Equal(new[] { "tool\t1", "firefox\t1", "com.apple.WebKit\t1" }, StandinStateFiles.Lines("appfirewall-controller"));

            // Disabling removes only that path from the firewall file; its socket filter line
            // turns to 0 instead of being deleted.
            await sib.SIBEnableApplicationRange(false, new[] { sib.Applications[2] });
            Assert.Equal(new[] { Executable(tool), Executable(firefox) }, StandinStateFiles.Lines("sib-firewall"));
            Assert.Contains("com.apple.WebKit\t0", StandinStateFiles.Lines("appfirewall-controller"));

            // Removing an enabled application takes it off the firewall first.
            await sib.ApplicationRemoveRangeAsync(new[] { sib.Applications[0] });
            Assert.Equal(new[] { "Firefox", "Safari" }, sib.Applications.Select(a => a.Name));
            Assert.Equal(new[] { Executable(firefox) }, StandinStateFiles.Lines("sib-firewall"));
            Assert.Contains("tool\t0", StandinStateFiles.Lines("appfirewall-controller"));

            await sib.SibStatusChangeAsync(false);
            Assert.False(sib.IsSIBEnabled);
            // Turning binding off empties the firewall file and unloads the kext, but keeps the
            // list and the enabled flags, as the next engine shows.
            Assert.Empty(StandinStateFiles.Lines("sib-firewall"));
            Assert.DoesNotContain(KextId, Kextstat());
            EngineEnvironment.Terminate(manager);

            // A new engine over the same settings has the list, and turning SIB on binds the enabled one.
            manager = EngineEnvironment.ManagerCreate();
            sib = manager.SIBService;
            Assert.Equal(new[] { "Firefox", "Safari" }, sib.Applications.Select(a => a.Name));
            // The first entry was left enabled, and the second was disabled before binding was
            // turned off.
            Assert.Equal(new[] { true, false }, sib.Applications.Select(a => a.IsEnabled));
            // Clearing the file leaves only what the new engine writes for the next check, not the
            // 0 lines from before.
            File.WriteAllText(Path.Combine(StandinStateFiles.Folder, "appfirewall-controller"), string.Empty);

            await sib.SibStatusChangeAsync(true);
            Assert.Contains(KextId, Kextstat());
            Assert.Equal(new[] { Executable(firefox) }, StandinStateFiles.Lines("sib-firewall"));
            Assert.Equal(new[] { "firefox\t1" }, StandinStateFiles.Lines("appfirewall-controller"));

            await sib.SibStatusChangeAsync(false);
            Assert.DoesNotContain(KextId, Kextstat());
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void PersistenceHelper_StoredFormatRoundTrip()
        {
            // The helper reads and writes Settings.Default, so the save can be checked through
            // IPBindApplications.
            var helper = new SibPersistenceHelper(Settings.Default);
            var enabled = new Application("/Applications/Firefox.app", "firefox", "/Applications/Firefox.app/Contents/MacOS/firefox") { IsEnabled = true };
            var disabled = new Application("/Applications/Tool.app", "tool", "/Applications/Tool.app/Contents/MacOS/tool");

            // Each entry is stored as path, process name, process path and a 1 or 0 flag,
            // separated by single colons; entries are joined by a double colon.
            helper.ApplicationsSave(new[] { enabled, disabled }.ToReadOnly());
            Assert.Equal("/Applications/Firefox.app:firefox:/Applications/Firefox.app/Contents/MacOS/firefox:1"
                + "::/Applications/Tool.app:tool:/Applications/Tool.app/Contents/MacOS/tool:0", Settings.Default.IPBindApplications);

            // An entry without four fields is dropped; only "1" loads as enabled.
            Settings.Default.IPBindApplications += "::/Broken.app:broken::/Odd.app:odd:/Odd.app/odd:yes";
            var loaded = helper.ApplicationsLoad();
            // /Broken.app has only two fields and is gone; /Odd.app loads as Odd.
            Assert.Equal(new[] { "Firefox", "Tool", "Odd" }, loaded.Select(a => a.Name));
            Assert.Equal(new[] { "/Applications/Firefox.app", "/Applications/Tool.app", "/Odd.app" }, loaded.Select(a => a.FullPath));
            Assert.Equal(new[] { "firefox", "tool", "odd" }, loaded.Select(a => a.ProcessName));
            Assert.Equal(enabled.FullPathToProcess, loaded[0].FullPathToProcess);
            Assert.Equal(new[] { true, false, false }, loaded.Select(a => a.IsEnabled));
        }

        [Fact]
        public async Task ManagerCore_FirewallOrSocketFilterStepFails_RollsBack()
        {
            // The firewall step refuses an application without a process path: the kext is unloaded again.
            var core = new SibManagerCore(NSBundle.MainBundle);
            // An empty process path makes SibEnableAsync throw SIBException, and afterwards
            // kextstat no longer lists the kext.
            await Assert.ThrowsAsync<SIBException>(() => core.SibEnableAsync(new[] { new Application("/x/Broken.app", "broken", string.Empty) }));
            Assert.DoesNotContain(KextId, Kextstat());

            // A bundle whose kext id only contains AppFirewall's: kextstat's check passes, but
            // ApplicationFirewallController finds AppFirewall not loaded and fails, so both steps are undone.
            string bundle = Path.Combine(_folder, "Test.app");
            string resources = Path.Combine(bundle, "Contents", "Resources");
            // Only a copy of the kext's Info.plist is placed in the test bundle, with "Test"
            // appended to the id, so the loaded id contains KextId.
            Directory.CreateDirectory(Path.Combine(resources, "kext", "AppFirewall.kext", "Contents"));
            File.WriteAllText(Path.Combine(resources, "kext", "AppFirewall.kext", "Contents", "Info.plist"),
                File.ReadAllText(NSBundle.MainBundle.PathForResource("AppFirewall.kext/Contents/Info.plist", string.Empty, "kext", string.Empty)).Replace(KextId, KextId + "Test"));
            // The test bundle's Applications resource links to the main bundle's, so the helper
            // programs are found where the engine looks for them.
            Directory.CreateSymbolicLink(Path.Combine(resources, "Applications"), NSBundle.MainBundle.PathForResource("Applications", string.Empty, string.Empty, string.Empty));
            string tool = AppBundleCreate(_folder, "Tool", "com.example.tool");

            core = new SibManagerCore(new NSBundle(bundle));
            // After the failure the kext is not listed and both firewall state files are empty.
            await Assert.ThrowsAsync<SIBException>(() => core.SibEnableAsync(new[] { new Application(tool, "tool", Executable(tool)) }));
            Assert.DoesNotContain(KextId, Kextstat());
            Assert.Empty(StandinStateFiles.Lines("sib-firewall"));
            Assert.Empty(StandinStateFiles.Lines("appfirewall-controller"));
        }

        [Fact]
        public void HelperProgram_KextAndFirewallCommands()
        {
            string folder = _folder;
            // The kext and both scripts come from the main bundle's resources, where the helper
            // accepts scripts from.
            string kext = NSBundle.MainBundle.PathForResource("AppFirewall.kext", string.Empty, "kext", string.Empty);
            string enable = NSBundle.MainBundle.PathForResource("SibFirewallEnable.sh", string.Empty, "SIBScripts", string.Empty);
            string disable = NSBundle.MainBundle.PathForResource("SibFirewallDisable.sh", string.Empty, "SIBScripts", string.Empty);

            var result = ProgramRunner.Run("IXRIRAHelper", folder, "--kextload", kext);
            // Passing the output as the message shows what the helper printed when it fails.
            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Contains(KextId, Kextstat());

            // The firewall commands run from the helper laid out in the bundle, as the engine runs it.
            const string helper = "Contents/Resources/Applications/IXRIRAHelper.app/Contents/MacOS/IXRIRAHelper";
            // The enable command takes a colon-separated list of paths, and the firewall file
            // receives them one per line.
            Assert.Equal(0, ProgramRunner.Run(helper, folder, "--sib-firewall-enable", enable, "/a/one:/b/two:/c/three").ExitCode);
            Assert.Equal(new[] { "/a/one", "/b/two", "/c/three" }, StandinStateFiles.Lines("sib-firewall"));
            // -s removes just the given path; -a in the next call clears every entry.
            Assert.Equal(0, ProgramRunner.Run(helper, folder, "--sib-firewall-disable-selected", disable, "-s", "/b/two").ExitCode);
            Assert.Equal(new[] { "/a/one", "/c/three" }, StandinStateFiles.Lines("sib-firewall"));
            Assert.Equal(0, ProgramRunner.Run(helper, folder, "--sib-firewall-disable-all", disable, "-a").ExitCode);
            Assert.Empty(StandinStateFiles.Lines("sib-firewall"));

            // A script outside the bundle's SIBScripts folder is not run as root.
            string script = Path.Combine(folder, "other.sh");
            File.WriteAllText(script, "#!/bin/sh\ntouch \"$0.ran\"\n");
            // Read and execute for the owner, so the script can run and a refusal is not caused by
            // its file mode.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            Assert.Equal(3, ProgramRunner.Run(helper, folder, "--sib-firewall-enable", script, "/a/one").ExitCode);
            // The script would leave a .ran file beside itself if it ran, so the missing file
            // together with exit code 3 shows it was refused.
            Assert.False(File.Exists(script + ".ran"));

            // Unloading last leaves the kext unloaded for the tests that follow.
            Assert.Equal(0, ProgramRunner.Run("IXRIRAHelper", folder, "--kextunload", kext).ExitCode);
            Assert.DoesNotContain(KextId, Kextstat());
        }
    }
}
