/*
 * Gathers details about the local machine as strings or integers: CPU clock speeds, the highest
 * installed .NET Framework version, screen sizes and count, and the versions of two COM or
 * registry-registered applications. Registry keys are read from HKLM and HKCR, and COM class GUIDs
 * are followed to the server file on disk, whose version resource gives the result. The class
 * keeps no state beyond the single instance exposed by Instance. Some methods swallow errors and
 * return partial, "unknown" or null results, while others let exceptions propagate.
 */
namespace Shared.Framework.Win32
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Shared.Framework.MVVM;

	public class HardwareConfiguration : IHardwareConfiguration
	{
		/// <summary>
		/// Private so that Instance is the only way to obtain an object.
		/// </summary>
		private HardwareConfiguration()
		{
		}

		public string GetCPUSpeeds()
		{
			var sCpuSpeeds = new StringBuilder();

			try
			{
				var bFirst = true;

				// Each subkey is one processor, and its speed is joined with ", ", giving for
				// example "2400, 2400". If a later subkey fails, the catch keeps the speeds
				// already appended, so a partial list is returned.
				using (var parent = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor", false))
				{
					foreach (var sSubKey in parent.GetSubKeyNames())
					{
						using (var vaInfo = parent.OpenSubKey(sSubKey, false))
						{
							// Assumes a DWORD value; a missing or differently typed value throws
							// into the outer catch.
							var iSpeedMhZ = (int)vaInfo.GetValue("~MHz");
							sCpuSpeeds.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", bFirst ? "" : ", ", iSpeedMhZ);
							bFirst = false;
						}
					}
				}
			}
			catch
			{
			}

			return sCpuSpeeds.ToString();
		}

		public string GetHighestDotNetVersion()
		{
			// Version() is 0.0, so any parsed version beats it, and "unknown" survives only if
			// nothing parses.
			var vFrameworkTop = new Version();
			var sFrameworkTopVersion = "unknown";

			try
			{
				using (var vNetFxSetupKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", false))
				{
					if (vNetFxSetupKey != null)
					{
						foreach (var sNetFxVersionKeyName in vNetFxSetupKey.GetSubKeyNames())
						{
							using (var vNetFxVersionKey = vNetFxSetupKey.OpenSubKey(sNetFxVersionKeyName, false))
							{
								var lsValueNames = new List<string>(vNetFxVersionKey.GetValueNames());

								// When a Version value exists it decides the result, and continue
								// skips the key-name parse even if that value is unparseable.
								if (lsValueNames.Contains("Version"))
								{
									try
									{
										var v40 = new Version((string)vNetFxVersionKey.GetValue("Version"));

										if (v40 > vFrameworkTop)
										{
											vFrameworkTop = v40;
											sFrameworkTopVersion = vFrameworkTop.ToString();
											// GetServicePackLevel returns null when there is no
											// service pack, and concatenating null adds nothing.
											sFrameworkTopVersion += GetServicePackLevel(vNetFxVersionKey);
										}

										continue;
									}
									catch
									{
										continue;
									}
								}

								try
								{
									// Falls back to the key name minus a leading 'v', so "v3.5"
									// gives 3.5; names that don't parse are skipped.
									if (System.Version.TryParse(sNetFxVersionKeyName.TrimStart('v'), out var v35))
									{
										if (v35 > vFrameworkTop)
										{
											vFrameworkTop = v35;
											sFrameworkTopVersion = vFrameworkTop.ToString();
											sFrameworkTopVersion += GetServicePackLevel(vNetFxVersionKey);
										}
									}
								}
								catch
								{
								}
							}
						}
					}
				}
			}
			catch
			{
			}

			return sFrameworkTopVersion;
		}

		public string GetNoahVersion()
		{
			string version = null;
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"NoahModuleServer.ModuleServerCtrl\CLSID", false))
			{
				if (key != null)
				{
					// The unnamed default value of the CLSID key holds the class GUID.
					if (key.GetValue("") is string guid)
					{
						// The [WOW6432Node] placeholder is resolved by GetPotentiallyRedirectedKey
						// into the plain and the WOW6432Node path.
						string subkey = string.Format(CultureInfo.InvariantCulture, @"[WOW6432Node]CLSID\{0}\InprocServer32", guid);
						using (RegistryKey inKey = GetPotentiallyRedirectedKey(Registry.ClassesRoot, subkey))
						{
							if (inKey != null)
							{
								string filename = Convert.ToString(inKey.GetValue(""), CultureInfo.InvariantCulture);
								version = GetProductVersion(filename);
								if (version == "3.0.0.0")
								{
									version = GetFileVersion(filename);
								}
							}
						}
					}
				}
			}
			return version;
		}

		public int GetPrimaryScreenHeight()
		{
			return Screen.PrimaryScreen.Bounds.Size.Height;
		}

		public int GetPrimaryScreenWidth()
		{
			return Screen.PrimaryScreen.Bounds.Size.Width;
		}

		public string GetProHear32Version()
		{
			RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"prohear.StarDataServer\CLSID");
			if (key != null)
			{
				string guid = Convert.ToString(key.GetValue(""), CultureInfo.InvariantCulture);
				string subkey = string.Format(CultureInfo.InvariantCulture, @"CLSID\{0}\LocalServer32", guid);
				key = Registry.ClassesRoot.OpenSubKey(subkey);
				if (key != null)
				{
					string path = Convert.ToString(key.GetValue(""), CultureInfo.InvariantCulture);
					// Cuts off command-line switches, so "app.exe /x" becomes "app.exe" before the
					// version lookup.
					int slash = path.IndexOf(" /");
					if (slash > -1)
					{
						path = path.Substring(0, slash);
					}
					return GetProductVersion(path);
				}
			}
			return null;
		}

		public string GetProHearNetVersion()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Zenrovio Laboratories\ProHear.NET", false))
			{
				if (key != null)
				{
					return (string)key.GetValue("Version");
				}
			}

			return null;
		}

		public int GetScreenCount()
		{
			return Screen.AllScreens.Length;
		}

		/// <summary>
		/// Removes the placeholder and tries the path; if that key is missing, it swaps in
		/// "WOW6432Node\" and tries again, returning null if both fail.
		/// </summary>
		private RegistryKey GetPotentiallyRedirectedKey(RegistryKey parent, string subkey)
		{
			// Try without a WOW64 redirect
			string simpleSubkey = subkey.Replace("[WOW6432Node]", "");
			RegistryKey outKey = parent.OpenSubKey(simpleSubkey, false);
			if (outKey == null)
			{
				// Try explicitly with a WOW64 redirect.
				string redirectedSubkey = subkey.Replace("[WOW6432Node]", @"WOW6432Node\");
				outKey = parent.OpenSubKey(redirectedSubkey, false);
			}
			return outKey;
		}

		/// <summary>
		/// Only a missing file yields null; other errors propagate.
		/// </summary>
		private string GetFileVersion(string fileName)
		{
			try
			{
				return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns " SPn" for a positive SP value, otherwise null; a non-integer SP value throws.
		/// </summary>
		private string GetServicePackLevel(RegistryKey dotNetVersionKey)
		{
			var sp = dotNetVersionKey.GetValue("SP");

			if (sp != null)
			{
				var iSp = (int)sp;

				if (iSp > 0)
				{
					return $" SP{iSp.ToString(CultureInfo.InvariantCulture)}";
				}
			}

			return null;
		}

		private string GetProductVersion(string fileName)
		{
			// A missing file gives null instead of an exception.
			if (File.Exists(fileName))
			{
				return FileVersionInfo.GetVersionInfo(fileName).ProductVersion;
			}

			return null;
		}

		/// <summary>
		/// Created eagerly when the type initializes.
		/// </summary>
		public static HardwareConfiguration Instance { get; } = new HardwareConfiguration();
	}
}
