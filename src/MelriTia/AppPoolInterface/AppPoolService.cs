/*
 * Keeps one registry of named clients for the whole process, held in static fields guarded by one
 * lock, and lets one client flag all the others to reload their route table. RegisterClient
 * replaces any earlier entry and clears its flag. ReloadRouteTable sets the flag on every client
 * except the caller. NeedsReload reads a client's flag and then clears it, so each request is
 * reported once per client. Null or empty names are ignored, and unknown names give false.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace MelriTia.AppPoolInterface
{
    /// <summary>
    /// One client's name and whether a route-table reload is pending for it.
    /// </summary>
    public class AppPoolClientMap
    {
        public AppPoolClientMap(string client, bool reload)
        {
            Client = client;
            ReloadRouteTable = reload;
        }
        public string Client { get; set; }
        public bool ReloadRouteTable { get; set; }
    }
    public class AppPoolService : IAppPoolService
    {
        /// <summary>
        /// Static, so every service instance shares the same registry.
        /// </summary>
        private static Dictionary<string, AppPoolClientMap> clients = new Dictionary<string, AppPoolClientMap>();
        private static object locker = new object();

        public void RemoveClient(string clientName)
        {
            if (!string.IsNullOrEmpty(clientName))
            {
                try
                {
                    lock (locker)
                    {
                        if(clients.Keys.Contains(clientName))
                        {
                            clients.Remove(clientName);
                        }
                    }
                }
                catch (Exception)
                {
                    // Just here. Not doing anythign about it at the moment
                }
            }
            return;
        }

        public bool NeedsReload(string clientName)
        {
            bool needsReload = false;
            if (!string.IsNullOrEmpty(clientName))
            {
                try
                {
                    lock (locker)
                    {
                        if(clients.Keys.Contains(clientName))
                        {
                            needsReload = clients[clientName].ReloadRouteTable;
                            // Clearing after reading makes the flag one-shot: after client A calls
                            // ReloadRouteTable, client B's first NeedsReload returns true and its
                            // second returns false.
                            clients[clientName].ReloadRouteTable = false;
                        }
                    }
                }
                catch (Exception)
                {
                    // Just here. Not doing anythign about it at the moment
                }
            }
            return needsReload;
        }

        public void RegisterClient(string clientName)
        {
            if (!string.IsNullOrEmpty(clientName))
            {
                try
                {
                    lock (locker)
                    {
                        if (clients.Keys.Contains(clientName)) 
                        {
                            // Removing first lets an existing name re-register without Add
                            // throwing, and it resets that client's flag to false.
                            clients.Remove(clientName);
                        }
                        clients.Add(clientName, new AppPoolClientMap(clientName, false));
                    }
                }
                catch (Exception)
                {
                    // Just here. Not doing anythign about it at the moment
                }
            }
        }

        public void ReloadRouteTable(string clientName)
        {
            lock (locker)
            {
                List<string> clientsToRemove = new List<string>();
                foreach (var client in clients)
                {
                    // The caller that triggered the reload is not flagged.
                    if(client.Key != clientName)
                    {
                        try
                        {
                            client.Value.ReloadRouteTable = true;
                        }
                        catch (Exception)
                        {
                            // client not getting pingable at the moment. Add it to the list of clients to remove
                            clientsToRemove.Add(client.Key);
                        }
                    }
                }

                // Removal waits until after the loop because a Dictionary cannot be changed while
                // it is being enumerated.
                if(clientsToRemove.Count > 0)
                {
                    foreach (var client in clientsToRemove)
                    {
                        clients.Remove(client);
                    }
                }
            }
        }
    }
}
