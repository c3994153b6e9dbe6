/*
 * Static helpers for remote fitting launch. They recognise protocol messages by a case-insensitive
 * prefix, check whether the current executable is the host for the requested office system, and
 * match the requested manufacturer module against the installed ones. When the host differs,
 * EnsureApplicationOfficeSystem starts the matching executable with the same arguments and returns
 * false so the caller can stop. VerifyApplicationManufacturer also records its verdict on the data
 * object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ProFit.Framework.Configuration;
using ProFit.OfficeSystem;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;

namespace ProFit.Host.Common.RemoteFitting
{
	public static class RemoteFittingApplicationHelper
	{
		private const string RemoteFittingProtocol = "profitremotefitting:";

		/// <summary>
		/// Null, empty or whitespace input returns false before the prefix check, so callers may
		/// pass any string.
		/// </summary>
		public static bool IsRemoteFittingInitiationAction(string initialAction)
		{
			return !string.IsNullOrWhiteSpace(initialAction) && initialAction.StartsWith(RemoteFittingProtocol, StringComparison.InvariantCultureIgnoreCase);	
		}

		public static bool EnsureApplicationOfficeSystem(RemoteFittingInitiationData remoteFittingInitiationData, string[] args)
		{
			remoteFittingInitiationData.ThrowIfNull(nameof(remoteFittingInitiationData));
			return EnsureApplicationOfficeSystem(remoteFittingInitiationData.OfficeSystemName, args);
		}

		public static ModuleIDEnum? VerifyApplicationManufacturer(RemoteFittingInitiationData remoteFittingInitiationData)
		{
			remoteFittingInitiationData.ThrowIfNull(nameof(remoteFittingInitiationData));
			var installedManufacturers = (VersionNumberProvider.Instance.InstalledManufacturers?.ToList()).GetManufacturerModuleIDs();
			var manufacturer = GetManufacturer(remoteFittingInitiationData.ModuleId, installedManufacturers);
			remoteFittingInitiationData.IsModuleIdValid = manufacturer != null;
			return manufacturer;
		}

		private static bool EnsureApplicationOfficeSystem(string officeSystemName, string[] args)
		{
			var newProcessName = GetApplicationProcessName(officeSystemName);
			var currentProcess = Process.GetCurrentProcess();
			var isCurrentProcessAppropriate = IsCurrentProcessAppropriate(newProcessName, currentProcess.ProcessName);
			if (isCurrentProcessAppropriate)
			{
				return true;
			}

			StartNewProcess(currentProcess, newProcessName, args);
			return false;
		}

		/// <summary>
		/// A null expected name comes from an unmapped office system and counts as appropriate, so
		/// unknown names never cause a relaunch.
		/// </summary>
		private static bool IsCurrentProcessAppropriate(string expectedProcessName, string currentProcessName)
		{
			return expectedProcessName == null || string.Equals(expectedProcessName, currentProcessName, StringComparison.InvariantCultureIgnoreCase);
		}

		private static void StartNewProcess(Process currentProcess, string newProcessName, string[] args)
		{
			var newProcessFileName = newProcessName + ".exe";
			// If the current module path is unavailable, the bare file name is passed to
			// Process.Start.
			var moduleDirectory = Path.GetDirectoryName(currentProcess.MainModule?.FileName);
			if (moduleDirectory != null)
			{
				newProcessFileName = Path.Combine(moduleDirectory, newProcessFileName);
			}

			var startInfo = new ProcessStartInfo(newProcessFileName);
			foreach (var arg in args)
			{
				startInfo.ArgumentList.Add(arg);
			}

			Process.Start(startInfo);
		}

		/// <summary>
		/// Only the two names below map to a host process; anything else, including null, returns
		/// null.
		/// </summary>
		private static string GetApplicationProcessName(string officeSystemName)
		{
			switch (officeSystemName)
			{
				case "NOAH4":
					return "ProFit.Host.Noah4Host";
				case "PB":
					return "ProFit.Host.PatientBase";
				default:
					return null;
			}
		}

		/// <summary>
		/// A value qualifies only if Enum.TryParse accepts it, it is not MinValue, and it is in the
		/// installed list. For example, a number naming a module that is not installed yields null.
		/// </summary>
		private static ModuleIDEnum? GetManufacturer(string manufacturerNumber, IEnumerable<ModuleIDEnum> installedManufacturers)
		{
			return Enum.TryParse<ModuleIDEnum>(manufacturerNumber, out var manufacturer) && manufacturer != ModuleIDEnum.MinValue && installedManufacturers.Any(x => x == manufacturer)
				? manufacturer
				: null;
		}
	}
}
