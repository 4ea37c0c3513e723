/*
 * Exercises the engine's rule-checking code through its public methods, one test per area: user
 * name and credential checks, proxy host and port validation with repair of stored proxy settings,
 * next-server selection under random, custom random and manual modes, load balancing, the IP
 * history file, and persistence of server tops and numeric settings. ServerManagerCreate builds a
 * small server manager from tuples so each selection test controls server addresses, country
 * codes, random exclusion and load. Several tests change process-wide state such as Settings files
 * and the current culture, so they rely on running one at a time within the Engine collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ELDERIA;
using QUALAREN;
using QUALAREN.Managers;
using QUALAREN.Properties;
using Xunit;

namespace Nornevik.Tests.Engine
{
    /// <summary>
    /// xUnit runs test classes in the same collection one after another, which matters here because
    /// these tests share Settings, ServiceLocator and CultureInfo.CurrentCulture.
    /// </summary>
    [Collection("Engine")]
    public class EngineRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so EngineEnvironment.Ensure runs before each
        /// one.
        /// </summary>
        public EngineRulesTests()
        {
            EngineEnvironment.Ensure();
        }

        [Fact]
        public void CredentialsManager_UserNameRules()
        {
            Assert.True(CredentialsManager.UserNameValidate("user123", true));
            // An underscore is refused even when the second argument is false.
            Assert.False(CredentialsManager.UserNameValidate("user_1", false));
            // "ab" is refused with true but accepted with false, so the second argument decides
            // whether a short name is rejected; the next two lines put the accepted maximum at 32
            // characters.
            Assert.False(CredentialsManager.UserNameValidate("ab", true));
            Assert.True(CredentialsManager.UserNameValidate("ab", false));
            Assert.True(CredentialsManager.UserNameValidate(new string('a', 32), true));
            Assert.False(CredentialsManager.UserNameValidate(new string('a', 33), true));

            var settings = new Settings { IsLoginInfoSaved = false };
            var credentials = new CredentialsManager(settings);
            var provided = 0;
            credentials.AuthenticationInfoProvided += (s, e) => provided++;
            // Both refused calls throw before raising AuthenticationInfoProvided, which is why the
            // counter is exactly 1 after the one valid call.
            Assert.Throws<ArgumentException>(() => credentials.AuthenticationInfoProvide(string.Empty, "pw"));
            Assert.Throws<ArgumentException>(() => credentials.AuthenticationInfoProvide("bad name", "pw"));
            credentials.AuthenticationInfoProvide("user1", "pw");
            Assert.Equal(1, provided);
            Assert.Equal("pw", credentials.PasswordGet());
            // Not persisted: the settings keep no login.
            Assert.Equal(string.Empty, settings.UserName);
        }

        [Fact]
        public void ProxyServerManager_HostAndPortValidation()
        {
            Assert.Equal(HostNameValueValidity.Empty, ProxyServerManager.IPAddressHostNameValidate(string.Empty));
            Assert.Equal(HostNameValueValidity.Valid, ProxyServerManager.IPAddressHostNameValidate("127.0.0.1"));
            Assert.Equal(HostNameValueValidity.Valid, ProxyServerManager.IPAddressHostNameValidate("proxy.local"));
            Assert.Equal(HostNameValueValidity.Invalid, ProxyServerManager.IPAddressHostNameValidate("bad host!"));

            // Expected repairs: empty becomes the minimum 1, "123456" is capped at 65535, "8a0"
            // drops its letter to give "80", and "0" is raised to 1.
            Assert.Equal("1", ProxyServerManager.PortValueValidateAndAdjust(string.Empty));
            Assert.Equal("65535", ProxyServerManager.PortValueValidateAndAdjust("123456"));
            Assert.Equal("80", ProxyServerManager.PortValueValidateAndAdjust("8a0"));
            Assert.Equal("1", ProxyServerManager.PortValueValidateAndAdjust("0"));

            // Stored settings that can't work are repaired: HTTP with no server falls back to no proxy.
            var settings = new Settings { ProxyType = WebProxyType.Http, ProxyHttpServer = "bad host!", ProxyHttpPort = 0, ProxyHttpUser = "u", ProxyHttpPassword = string.Empty };
            // The constructor is what repairs the settings; the three asserts below read the same
            // Settings object it was given.
            var manager = new ProxyServerManager(settings);
            Assert.Equal(WebProxyType.None, settings.ProxyType);
            Assert.Equal(ProxyServerManager.PortDefaultHttp, settings.ProxyHttpPort);
            // The user is cleared because no password goes with it.
            Assert.Equal(string.Empty, settings.ProxyHttpUser);
            Assert.True(manager.ProxyServerSettingsValidate());

            // Setting the type directly on Settings bypasses the repair, so validation fails until
            // the manager is given a usable server.
            settings.ProxyType = WebProxyType.Http;
            Assert.False(manager.ProxyServerSettingsValidate());
            manager.ProxyHttpServer = "127.0.0.1";
            Assert.True(manager.ProxyServerSettingsValidate());
        }

        /// <summary>
        /// Each tuple becomes one server named after its index, with capacity 100 and TCP port 443,
        /// plus a load entry matched by IP; every server falls under the single US group, and the
        /// log callback discards its lines.
        /// </summary>
        static ServerManager ServerManagerCreate(Settings settings, params (string ip, string cc, bool excluded, int load)[] servers)
        {
            var manager = new ServerManager(settings, ServiceLocator.MessageService);
            manager.ParseGroups(new List<GroupInfo> { new GroupInfo { cc = "US", group_name = "USA" } });
            var infos = servers.Select((s, i) => new ServerInfo { name = "USA, City" + i + " (LOC" + i + " S1)", cc = s.cc, ip = s.ip, excluded_from_random = s.excluded, capacity = 100, tcp_port = 443 }).ToList();
            var loads = servers.Select(s => new ServerLoadBalancingInfo { ip = s.ip, cap = 100, load = s.load }).ToList();
            manager.ServerInitialize(infos.ToReadOnly(), loads.ToReadOnly(), new GeoCoordinates(0, 0), false, line => { });
            return manager;
        }

        [Fact]
        public void ServerManager_NextServer_RandomCustomManual()
        {
            // Load balancing off and optimization at zero leave only the selection mode to decide
            // which server comes back.
            var settings = new Settings { ServerSelectionMode = ServerSelectionMode.Random, IsLoadBalancingEnabled = false, ServerOptimizationPercentage = 0, SelectedItemId = string.Empty };
            var manager = ServerManagerCreate(settings, ("127.0.0.2", "US", false, 0), ("127.0.0.3", "US", true, 0));
            ServerBase server;

            // Random never picks a server excluded from random selection.
            for (int i = 0; i < 20; i++)
            {
                // Twenty tries make it unlikely that random chance alone keeps picking the
                // included server.
                Assert.Equal(ServerNextGetResult.Success, manager.ServerNextGetTry(false, out server));
                Assert.Equal("127.0.0.2", server.ConnectionInfoGet().IpAddress);
            }

            // Custom random picks only from the servers the user included, and none is an error.
            manager.ServerSelectionMode = ServerSelectionMode.RandomCustom;
            foreach (var s in manager.ServersAll) s.IsIncludedToRandom = false;
            Assert.Equal(ServerNextGetResult.RandomSelectionEmpty, manager.ServerNextGetTry(false, out server));
            Assert.Null(server);
            manager.ServersAll.Single(s => s.IpAddress == "127.0.0.3").IsIncludedToRandom = true;
            Assert.Equal(ServerNextGetResult.Success, manager.ServerNextGetTry(false, out server));
            Assert.Equal("127.0.0.3", server.ConnectionInfoGet().IpAddress);
            // The inclusion is also written to the settings, not only held on the server object.
            Assert.Contains(server.Id, settings.SettingServerIncludeToRandomGet());

            // Manual gives the selected server.
            manager.ServerSelectionMode = ServerSelectionMode.Manual;
            manager.ServerSelect(manager.ServersAll.Single(s => s.IpAddress == "127.0.0.3").Id);
            Assert.Equal(ServerNextGetResult.Success, manager.ServerNextGetTry(false, out server));
            Assert.Equal("127.0.0.3", server.ConnectionInfoGet().IpAddress);
        
            // A server without a country code goes into Other.
            manager = ServerManagerCreate(settings, ("127.0.0.4", null, false, 0));
            Assert.Equal("127.0.0.4", manager.GroupOther.ServerServers.Single().IpAddress);
        }

        [Fact]
        public void ServerManager_LoadBalancing_SwitchesOnlyAboveThreshold()
        {
            // LoadBalancingThreshold is a string here, and Manual mode makes the selected server
            // the starting point that load balancing may replace.
            var settings = new Settings { ServerSelectionMode = ServerSelectionMode.Manual, IsLoadBalancingEnabled = true, LoadBalancingWarningShow = false,
                LoadBalanceType = LoadBalancingType.Country, ProtocolType = ServerProtocolType.OpenVPN, ServerViewMode = ServerViewMode.Server, LoadBalancingThreshold = "30", SelectedItemId = string.Empty };
            var manager = ServerManagerCreate(settings, ("127.0.0.2", "US", false, 10), ("127.0.0.3", "US", false, 20), ("127.0.0.4", "US", false, 90));
            ServerBase server;

            // 3 servers at threshold 30: the cutoff is the load at index 3 * 30 / 100 = 0 (10%).
            manager.ServerSelect(manager.ServersAll.Single(s => s.IpAddress == "127.0.0.4").Id);
            // The return value is ignored; only the chosen server is checked.
            manager.ServerNextGetTry(false, out server);
            // The selected server at 90% load is above the 10% cutoff, so the least loaded server
            // replaces it.
            Assert.Equal("127.0.0.2", server.ConnectionInfoGet().IpAddress);

            // The least loaded server itself is kept.
            manager.ServerSelect(manager.ServersAll.Single(s => s.IpAddress == "127.0.0.2").Id);
            manager.ServerNextGetTry(false, out server);
            Assert.Equal("127.0.0.2", server.ConnectionInfoGet().IpAddress);

            // With load balancing off the heavy server stays.
            manager.IsLoadBalancingEnabled = false;
            manager.ServerSelect(manager.ServersAll.Single(s => s.IpAddress == "127.0.0.4").Id);
            manager.ServerNextGetTry(false, out server);
            Assert.Equal("127.0.0.4", server.ConnectionInfoGet().IpAddress);
        }

        [Fact]
        public void IPHistoryManager_FileKeepsItemsUntilCleared()
        {
            // A fresh file name per run keeps this test from reading history left by another run.
            string fileName = "iphistory-" + Guid.NewGuid().ToString("N") + ".txt";
            var history = new IPHistoryManager(fileName);
            history.IPHistoryItemAdd(new DateTime(2024, 1, 2, 3, 4, 5), "USA, New York", "127.0.0.2", "US");
            history.IPHistoryItemAdd(new DateTime(2024, 1, 3, 3, 4, 5), "Germany, Berlin", "127.0.0.3", "DE");
            // Each added item takes one line of the file.
            Assert.Equal(2, File.ReadAllLines(history.IpHistoryFilePath).Length);

            var reloaded = new IPHistoryManager(fileName);
            Assert.Equal(2, reloaded.IPHistoryItemsCount());
            Assert.Equal("Germany, Berlin", reloaded.IPHistoryItemGet(1).ServerName);
            Assert.Equal("127.0.0.3", reloaded.IPHistoryItemGet(1).IPAddress);
            Assert.Equal("DE", reloaded.IPHistoryItemGet(1).CountryCode);
            // With two items, valid indexes are 0 and 1.
            Assert.Throws<ArgumentOutOfRangeException>(() => reloaded.IPHistoryItemGet(2));

            // Saved under one regional format, read back under another.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                reloaded.IPHistoryItemAdd(new DateTime(2024, 1, 4, 3, 4, 5), "Japan, Tokyo", "127.0.0.4", "JP");
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // A fresh manager rereads the file, so the timestamp must survive being written
                // under one culture's format and parsed under another.
                Assert.Equal(new DateTime(2024, 1, 4, 3, 4, 5), new IPHistoryManager(fileName).IPHistoryItemGet(2).TimeStamp);
            }
            finally
            {
                // Restoring the culture in finally keeps a failed assert from leaving later tests
                // under de-DE.
                CultureInfo.CurrentCulture = culture;
            }

            reloaded.Clear();
            // Clear removes the file itself, and a new manager then starts empty.
            Assert.False(File.Exists(history.IpHistoryFilePath));
            Assert.Equal(0, new IPHistoryManager(fileName).IPHistoryItemsCount());
        }

        [Fact]
        public void Settings_ServerTopAndValues_SurviveARestart()
        {
            var created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var settings = new Settings
            {
                ServerPingTop = new[] { new ServerPingInfo { ServerId = "a", Ping = 12 } },
                ServerSpeedTop = new[] { new ServerSpeedInfo { ServerId = "b", Speed = 3400 } },
                ServerTopCreationTime = created,
                UpdateNotificationLastDay = 45000.5
            };
            // Save must come before the second Settings object, which reads back only what was
            // written.
            settings.Save();

            var restarted = new Settings();
            Assert.Equal("a", restarted.ServerPingTop.Single().ServerId);
            Assert.Equal(12, restarted.ServerPingTop.Single().Ping);
            Assert.Equal(3400, restarted.ServerSpeedTop.Single().Speed);
            // The saved time has UTC kind; converting the reloaded value to UTC lets the
            // comparison pass whatever kind it comes back with.
            Assert.Equal(created, restarted.ServerTopCreationTime.Value.ToUniversalTime());
            // The fractional part must survive the round trip, not only the whole number.
            Assert.Equal(45000.5, restarted.UpdateNotificationLastDay);
        }
    }
}
