/*
 * Drives a VpnClientManager built by EngineEnvironment through startup loading, a refused login,
 * an API that stops answering, a connect with outdated load data, and the domain list the HTTP
 * loader reads. It checks the states entered and the messages shown. A StateLog records each state
 * in order, and its Wait polls until a state has been entered enough times.
 * EngineEnvironment.Messages keeps every message shown for the whole process. Each test that
 * builds a manager ends with EngineEnvironment.Terminate, so the next test in the serial
 * collection starts without a running engine.
 */
using System;
using System.IO;
using System.Linq;
using ELDERIA;
using QUALAREN;
using QUALAREN.DataAccess;
using QUALAREN.DataTypes;
using QUALAREN.Exceptions;
using QUALAREN.StateMachine;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// The engine's load, account and update jobs through VpnClientManager as the UI builds
    /// it, against the stand-in API; the fixture's DataAccess.config lists a dead domain first.
    /// </summary>
    [Collection("Engine")]
    public class DataLoadTests
    {
        /// <summary>
        /// Builds a manager with a StateLog and the login filled in but not loaded, so the test
        /// decides when StartupLoad runs.
        /// </summary>
        static VpnClientManager LoggedInManagerCreate(string password, out StateLog log)
        {
            var manager = EngineEnvironment.ManagerCreate();
            log = new StateLog(manager);
            manager.CredentialsManager.UserName = "alice";
            manager.CredentialsManager.PasswordSet(password);
            return manager;
        }

        [Fact]
        public void StartupLoad_Disconnected_WithServersGroupsOriginalIpBillingAndUpdateNotice()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log, "alice", "alice123");

            // Only two states are entered, because SettingsReset turns off auto-connect, so no
            // connect follows the load.
            Assert.Equal(new[] { "Loading", "Disconnected" }, log.States);
            Assert.Equal(6, manager.ServerManager.ServersAll.Count());
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4", "127.0.0.5", "127.0.0.6", "127.0.0.7" },
                manager.ServerManager.ServersAll.Select(server => server.IpAddress).OrderBy(ip => ip));
            // Groups without servers are left out, and country codes are lowercased before
            // sorting, so the check does not depend on case.
            Assert.Equal(new[] { "de", "jp", "nl", "us" }, manager.ServerManager.NormalGroups.Where(group => group.ServerServers.Any()).Select(group => group.CountryCode.ToLowerInvariant()).OrderBy(cc => cc));
            Assert.Equal("127.0.0.1", manager.IpAddressOriginal.IpAddress);
            Assert.Equal("United States", manager.IpAddressOriginal.CountryName);
            Assert.Equal("New York", manager.GeoLocationOriginal.City);

            // Alice's billing says inactive (BILL_popup 2): a profile that gates auto-connect, and its notice.
            ProfileInfo profile = manager.ProfileService.ProfileInfo;
            Assert.Equal("alice", profile.Username);
            Assert.Equal(BillingNotificationType.Dialog, profile.BillingInfo.NotificationType);
            Assert.False(profile.IsActive);
            Assert.Contains("Your account is inactive. Renew it to connect.", EngineEnvironment.Messages.Shown);

            // The stand-in's version 9.9.0 is newer than 1.0.0.
            Assert.Contains("Update 9.9.0", EngineEnvironment.Messages.Shown);

            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void StartupLoad_WrongPassword_LoginFailed()
        {
            StateLog log;
            var manager = LoggedInManagerCreate("wrong1", out log);
            // Messages is shared by every test in the process, so the count is read first and only
            // its increase is checked.
            int loginFailedBefore = EngineEnvironment.Messages.LoginFailedCount;

            manager.StartupLoad();
            // A refused login still ends in Disconnected, not LoadingFailed, and leaves no profile
            // behind.
            log.Wait("Disconnected", 1, 30000);

            Assert.Equal(loginFailedBefore + 1, EngineEnvironment.Messages.LoginFailedCount);
            Assert.Null(manager.ProfileService.ProfileInfo);
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void StartupLoad_StandInStopped_LoadingFailed_ThenReloadLoads()
        {
            StateLog log;
            var manager = LoggedInManagerCreate("alice123", out log);
            try
            {
                // With the API stopped, loading fails. The finally block restarts it, so later
                // tests in the collection still have it even if an assertion here fails.
                EngineEnvironment.StubsRun("stop.sh", "api");
                manager.StartupLoad();
                log.Wait("LoadingFailed", 1, 30000);
                Assert.Equal(new[] { "Loading", "LoadingFailed" }, log.States);
                Assert.Null(manager.IpAddressOriginal);
            }
            finally
            {
                EngineEnvironment.StubsRun("start.sh");
            }

            // StartupLoad is called again on the same manager, now in LoadingFailed, and it loads
            // normally once the API answers.
            manager.StartupLoad();
            log.Wait("Disconnected", 1, 30000);
            Assert.Equal("127.0.0.1", manager.IpAddressOriginal.IpAddress);
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void Connect_OldLoadData_LoadsLoadBalancingFirst()
        {
            StateLog log;
            var manager = EngineEnvironment.LoadedManagerCreate(out log, "alice", "alice123");

            // Older than the 15 minutes the UI allows.
            string old = (DateTimeHelper.GetCurrentUnixTimestampSeconds() - 3600).ToString();
            manager.StaticData.timestampClient = old;
            manager.Connect();
            log.Wait("Connected", 1, 40000);

            // The second Loading and Disconnected pair is the reload that Connect triggers before
            // Connecting.
            Assert.Equal(new[] { "Loading", "Disconnected", "Loading", "Disconnected", "Connecting", "Connected" }, log.States);
            Assert.NotEqual(old, manager.StaticData.timestampClient);
            Assert.Equal(6, manager.StaticData.load.Count);

            manager.Disconnect();
            // Disconnected is counted to 3: two come from the loads and one from the disconnect.
            log.Wait("Disconnected", 3, 30000);
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void HttpDataLoader_DeadFirstDomain_SecondAnswers()
        {
            var manager = EngineEnvironment.ManagerCreate();

            // The first configured domain never answers, so a success here means the loader moved
            // on to the second domain in the list.
            TaskResult<IpInfo> result = manager.DataLoader.IpInfoLoadTaskGet(false).Result;

            Assert.True(result.IsSuccess);
            Assert.Equal("127.0.0.1", result.Result.IP);
            // "attempt 1 of 2" matches the two Disconnected domains in the list. The shared log is
            // polled with WaitFor rather than checked once.
            EngineEnvironment.WaitFor(() => ServiceLocator.ClientLogger.Log.Contains("Request LoadIpInfo failed (attempt 1 of 2)"), "the dead domain's failure");
            Assert.Contains(EngineEnvironment.DeadDomain, ServiceLocator.ClientLogger.Log);
            EngineEnvironment.Terminate(manager);
        }

        [Fact]
        public void DataAccessConfig_ListWithoutConnectedDomain_Refused()
        {
            EngineEnvironment.Ensure();
            string path = Path.Combine(EngineEnvironment.AppDataPath, "NoConnected.config");
            string list = "<add domain=\"127.0.0.1\" appState=\"Disconnected\"/>";
            // Only the ip section has its entry changed to appState Any, while db and sc keep just
            // the Disconnected entry.
            File.WriteAllText(path, EngineEnvironment.DataAccessConfig(list).Replace("<ip>" + list, "<ip>" + list.Replace("Disconnected", "Any")));

            // The DB list (checked first) has no domain for the connected state.
            var exception = Assert.Throws<EngineException>(() => HttpDataLoader.DomainsConfigValidate(HttpDataLoader.DomainsConfigLoad(path)));
            Assert.Equal("Data access DB domain collection for connected state is empty.", exception.Message);

            // A domain the list's clear tag takes away does not count either.
            path = Path.Combine(EngineEnvironment.AppDataPath, "Cleared.config");
            // The Connected domain comes before the clear tag, so clearing removes it and each
            // section is left with the Disconnected entry alone.
            File.WriteAllText(path, EngineEnvironment.DataAccessConfig("<add domain=\"127.0.0.1\" appState=\"Connected\"/><clear/>" + list));
            exception = Assert.Throws<EngineException>(() => HttpDataLoader.DomainsConfigValidate(HttpDataLoader.DomainsConfigLoad(path)));
            Assert.Equal("Data access DB domain collection for connected state is empty.", exception.Message);

            // The fixture's list passes.
            HttpDataLoader.DomainsConfigValidate(HttpDataLoader.DomainsConfigLoad(Path.Combine(EngineEnvironment.AppDataPath, "DataAccess.config")));
        }
    }
}
