using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.DataLog.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System;

namespace PRINOZO.FCP.FirmwareServices.DataLog.Factory
{
	/// <summary>
	/// Factory to generate the DataLog feature component
	/// </summary>
	public class DataLogFactory : DeviceComponentFactory
	{
		/// <summary>
		/// Create the appropriate DataLog feature
		/// </summary>
		public override object? CreateComponent(IDeviceContext context)
		{
			//If Piccolo & has Reset V1 Piccolo log command
			if (context.IsPiccolo && context.Piccolo!.Protocol.Services.Programming.Device.System.ResetDataLogV1.IsSupported)
			{
				// Piccolo with the ResetDataLogV1 service is checked first, so it wins even when
				// an SSI data log command is also available.
				return new DataLogPiccolo(context.Piccolo.Protocol);
			}
			
			// Else if has SSI log data command
			else if (context.FirmwareProtocol.IsComponentSupported<IDataLogCommand>())
			{
				return new DataLogSsiCommandBased(context.FirmwareProtocol);
			}
			
			// Else if has certain parameters, it's supported via parameters
			else
			{
				// This branch is reached without checking any parameters; callers are expected to
				// check IsComponentSupportedFor first.
				return new DataLogSsiParameterBased();
			}
		}

		/// <summary>
		/// Check if the compoment is supported for the current IDeviceContext
		/// </summary>
		public override bool IsComponentSupportedFor(IDeviceContext context)
		{
			// For Piccolo devices, support depends only on ResetDataLogV1, with no fallback to SSI
			// or parameters, whereas CreateComponent does fall back.
			if (context.Piccolo?.Protocol != null)
			{
				return context.Piccolo.Protocol.Services.Programming.Device.System.ResetDataLogV1.IsSupported;
			}

			bool isSupported = context.FirmwareProtocol.IsComponentSupported<IDataLogCommand>();
			if (isSupported == false)
			{
				IParameterAvailabilityProvider dp = context.AvailableParameters;
				// Parameter-based support requires DataLogEnable plus a readable aid time, given
				// either as the combined parameter or as both the Hours and Sec parameters.
				isSupported = dp.Contains(new ParameterIdentifier("DataLogEnable"))
					&& (dp.Contains(new ParameterIdentifier("DataLogAidTime"))
						|| (dp.Contains(new ParameterIdentifier("DataLogAidTimeHours")) && dp.Contains(new ParameterIdentifier("DataLogAidTimeSec"))));
			}

			return isSupported;
		}

		/// <summary>
		/// The DataLog component
		/// </summary>
		public override Type ComponentType => typeof(IDataLog);
	}
}
