/*
 * Helpers for a server list: one writes a table of servers to the debug log as warnings, the other
 * sorts by load and trims both ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELDERIA;

namespace QUALAREN
{

    class ServerHelper
    {
        public ServerHelper()
        {
        }

        public static void ServerOptimizationLog(IList<ServerBase> servers, string message)
        {

            Logger.WriteLine(DebugSink.Warning, "*");
            Logger.WriteLine(DebugSink.Warning, "*");
            Logger.WriteLine(DebugSink.Warning, string.Format("* {0} ({1} servers)", message, servers != null ? servers.Count : 0));
            Logger.WriteLine(DebugSink.Warning, "*");
            Logger.WriteLine(DebugSink.Warning, "*");

            if (servers == null || !servers.Any()) return;

            const String format = "{0,-50}{1,10}{2,10}{3,15}";
            Logger.WriteLine(DebugSink.Warning, string.Format(format, "Title:", "Capacity:", "Load:", "Pecentage:"));


            foreach (var serverBase in servers)
            {
                // Each entry must be a Server or a ServerAggregate. Any other subtype fails the
                // cast with InvalidCastException.
                Server s = (serverBase is Server) ? (Server)serverBase : ((ServerAggregate)serverBase).Server;

                Logger.WriteLine(DebugSink.Warning, string.Format(format,
                    s.Title, s.Capacity, s.Load, (int)(s.LoadPercentage * 100) + "%"));
            }
        }

        public static ReadOnlyCollection<ServerBase> ServerListOpimization(IList<ServerBase> servers, Double percentage)
        {
            if (servers == null)
            {
                throw new ArgumentNullException("servers");
            }
            if (percentage < 0 || percentage > 1)
            {
                throw new ArgumentOutOfRangeException("percentage");
            }

            // For 10 servers and 0.3: ordinal 3 and residual 7. After sorting, Skip(1) drops the
            // least loaded, and Take(7) keeps 7, dropping the 2 most loaded.
            int ordinal = (int)(servers.Count * percentage);
            int residual = servers.Count - ordinal;

            return servers.OrderBy(item => item.LoadPercentage).Skip(ordinal / 2).Take(residual).ToReadOnly();
        }
    }
}
