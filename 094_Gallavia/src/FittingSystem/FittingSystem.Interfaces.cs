/*
 * Declares the contract for a fitting-system server connection. Its request methods return only a
 * bool, so configuration and server details reach callers through events such as
 * onGetConfiguration and onServerInfo. Failures arrive through three separate exception events.
 * The Speechmap and ProbeGUIDE interfaces are obtained from it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using Gallavia.NetworkScanner;
using Gallavia.Common;
using Gallavia.Audiometry;
using Gallavia.Speechmap;
using Gallavia.ProbeGUIDE;
using Exceptions = Gallavia.Exceptions;

namespace Gallavia.FittingSystem
{
	public interface IFittingSystem
	{
		IEquipment networkServer { get; }

		bool getServerInfo();
		bool GetConfiguration();
		/// <summary>
		/// Takes one IMaxTMSPL, the same type listed in IConfigurations.maxtmspl.
		/// </summary>
		bool SetConfiguration(IMaxTMSPL maxtmspl);
        bool IsApplicationAvailable_Speechmap();
        ISpeechmap getSpeechmap();
        bool IsApplicationAvailable_ProbeGUIDE();
        IProbeGUIDE getProbeGUIDE();

		event EventHandler<Exceptions.ApplicationException> onApplicationException;
		event EventHandler<Exceptions.ServerException> onServerException;
		event EventHandler<Exceptions.UnknownException> onUnknownException;
		event EventHandler<IEquipment> onServerInfo;
		event EventHandler<IConfigurations> onGetConfiguration;
		event EventHandler<bool> onSetConfiguration;
	}

	public interface IConfigurations
	{
		List<IMaxTMSPL> maxtmspl { get; }
	}

	public interface IMaxTMSPL
	{
		string title { get; }
		string key { get; }

		string ToString();
	}
}
