/*
 * Defines the ProbeGUIDE contract: bool-returning requests open, measure on, cancel and close the
 * application for an ISide, while configurations and outcomes come back through typed events.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Gallavia.NetworkScanner;
using Gallavia.FittingSystem;
using Exceptions = Gallavia.Exceptions;
using Gallavia.Speechmap;

namespace Gallavia.ProbeGUIDE
{
	public interface IProbeGUIDE
	{
		event EventHandler<Exceptions.ApplicationException> onApplicationException;
		event EventHandler<Exceptions.ServerException> onServerException;
		event EventHandler<Exceptions.UnknownException> onUnknownException;
		event EventHandler<IConfigs> onConfigs;
		event EventHandler<bool> onAppOpen;
		event EventHandler<bool> onAppClose;
		event EventHandler<bool> onMeasuring;
		bool getAppConfigurations();
		/// <summary>
		/// The ISide type here is the one listed in IConfigs.sides.
		/// </summary>
		bool setAppOpen(ISide side);
		bool startMeasurement(ISide side);
		bool cancelMeasurement();
		bool setAppClose();
	}

	public interface IConfigs
	{
		List<ISide> sides { get; }
	}
}
