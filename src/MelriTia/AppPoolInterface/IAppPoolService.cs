/*
 * WCF service contract for the client registry: register a client, flag the other clients for a
 * route-table reload, poll for a pending reload, and remove a client.
 */
using System.ServiceModel;

namespace MelriTia.AppPoolInterface
{
    [ServiceContract]
    public interface IAppPoolService
    {
        [OperationContract]
        void RegisterClient(string clientName);

        [OperationContract]
        void ReloadRouteTable(string clientName);

        [OperationContract]
        bool NeedsReload(string clientName);

        [OperationContract]
        void RemoveClient(string clientName);
    }
}
