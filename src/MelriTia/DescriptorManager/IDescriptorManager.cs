/*
 * WCF service contract through which callers report, per system id, that descriptors or a points
 * report changed, or request a file sync folder update, with an async flag that defaults to false.
 */
using Reliable.BusinessDomains.Users;
using System.ServiceProcess;
using System.ServiceModel;
using RCWebViewDBLibrary.Database_Accessors;
using System.Timers;

namespace MelriTia.DescriptorManager
{
	[ServiceContract()]
	public interface IDescriptorManager
	{
		[OperationContract]
		void DescriptorsChanged(int systemId);

		[OperationContract]
		void PointsReportChanged(int systemId);

		[OperationContract]
		void UpdateFileSyncFolder(int systemId, bool async = false);
	}
}
