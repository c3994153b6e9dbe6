using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Gallavia.Common;
using Gallavia.FittingSystem;

namespace Gallavia.NetworkScanner
{
	public interface INetworkScanner
	{
		/// <summary>
		/// A single address scans one host; the two-address overloads scan the range from ipFrom to
		/// ipTo.
		/// </summary>
		void onStart(IPAddress ipAddress);
		void onStart(IPAddress ipFrom, IPAddress ipTo);
		void onStart(IPAddress ipFrom, IPAddress ipTo, string filter);

		/// <summary>
		/// Asks a running scan to start no further probes; onDone still fires once the started ones end.
		/// </summary>
		void cancelScan();

		List<IEquipment> getServerList();
		List<IService> getFilters();

		event EventHandler<IEquipment> onFoundServer;
		/// <summary>
		/// Raised once the scan ends; onFoundServer fires per server before it.
		/// </summary>
		event EventHandler onDone;
	}
}
