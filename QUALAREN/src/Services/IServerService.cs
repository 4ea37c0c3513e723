/*
 * Contract for the server list. View and selection modes are read-only with setter methods, beside
 * the groups, the selected provider, the current servers, three special groups and read-write
 * load-balancing settings. Most values have change events. ServerSelect and ServerExists work by
 * string id, and UpdateFastestServers takes a time with ping and speed results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QUALAREN.Services
{
    public interface IServerService
    {
        /// <summary>
        /// Getter only; it changes through ServerViewModeSet, just as ServerSelectionMode changes
        /// through ServerSelectionModeSet.
        /// </summary>
        ServerViewMode ServerViewMode { get; }

        ServerSelectionMode ServerSelectionMode { get; }

        ReadOnlyCollection<GroupBase> Groups { get; }

        IServerProvider ServerProviderSelected { get; }

        IEnumerable<ServerBase> ServersCurrent { get; }

        Group GroupGeoClosest { get; }

        Group GroupFastestPing { get; }

        Group GroupFastestSpeed { get; }

        bool IsLoadBalancingEnabled { get; set; }

        bool IsLoadBalancingAllowed { get; }

        /// <summary>
        /// LoadBalancingThreshold and LoadBalancingType have no change event, unlike the other
        /// load-balancing members.
        /// </summary>
        int LoadBalancingThreshold { get; set; }

        LoadBalancingType LoadBalancingType { get; set; }

        bool LoadBalancingWarningShow { get; set; }

        event EventHandler ServerViewModeChanged;

        event EventHandler ServerSelectionModeChanged;

        event EventHandler ServerListChanged;

        event EventHandler<ServerProviderSelectedChangedEventArgs> ServerProviderSelectedChanged;

        event EventHandler ServerTopListChanged;

        event EventHandler IsLoadBalancingAllowedChanged;

        event EventHandler IsLoadBalancingEnabledChanged;

        event EventHandler LoadBalancingWarningShowChanged;

        void ServerSelect(string id);

        bool ServerExists(string id);

        void ServerSelectionModeSet(ServerSelectionMode value);
        
        void ServerViewModeSet(ServerViewMode value);

        void UpdateFastestServers(DateTime updateTime, ReadOnlyCollection<TestPingResult> testPingResults, ReadOnlyCollection<TestSpeedResult> testSpeedResults);
    }
}
