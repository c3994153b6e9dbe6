/*
 * Launches the measurement tool and brings it to a prepared state. A failed launch, or a launch
 * that leaves no server, is reported as a critical error. After a successful launch it asks the
 * tool to prepare the whole system. The prepared report arrives through OnData, which optionally
 * logs supported signals and measurement types and then ends the operation.
 */
using System;
using Himsa.IMC2.DataDefinitions;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
	internal class IMCRemLaunchOperation : IMCRemOperation, IRemOperation, IDisposable
	{
		public override RemOperationType Operation
		{
			get
			{
				return RemOperationType.Launch;
			}
		}

		protected override bool AllErrorsAreCritical
		{
			get
			{
				return true;
			}
		}

		public IMCRemLaunchOperation(IMCRemTool imcTool)
			: base(imcTool)
		{			
		}

		protected override void OnIMCStart()
		{
			// A false return from Launch gives a critical error with the localized launch-failed
			// text. A null server after launch gives a critical error without text.
			if (base.IMCTool.Launch())
			{
				if (base.IMCTool.IMCServer == null)
				{
					base.SetError(new RemToolError(RemToolErrorType.Critical, null, null));
					AutoRealEarHelper.LogMessage("IMCRemLaunchOperation.OnIMCStart: IMCServer is null!");
				}
				else
				{
					AutoRealEarHelper.LogMessage("IMCRemLaunchOperation.OnIMCStart: Inspire is now connected to the measurement tool.");
					// Queries the prepared state and then requests whole-system preparation.
					// Completion arrives as DrSystemPrepared in OnData rather than from this call.
					base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdGetSystemPrepared, 2);
					object paramIn = new PrepareSystem
					{
						SubSystem = SubSystemPrepareSystem.SUBS_PREP_WHOLE,
						UIStatus = ShowModePrepareSystem.SHOWPRE_WAIT
					};
					base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdGotoSystemPrepared, 0, ref paramIn, null);
				}
			}
			else
			{
				string text = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pftsLaunchFailed);
				RemToolError value = new RemToolError(RemToolErrorType.Critical, text, null, null);
				base.SetError(value);
			}
		}

		/// <summary>
		/// Only the system-prepared report is acted on, and every other status is ignored.
		/// </summary>
		public override void OnData(DataReady data)
		{
			if (data.Status == DataReadyType.DrSystemPrepared)
			{
				bool objectFeatureConfigurationUIDataSupported = ProFit.Resources.GlobalResources.UIConfigurationManager.SupportsUIConfigurationFeature(ProFit.Resources.GlobalResources.UIConfigurationFeature.TargetableAudiogram);
				if (objectFeatureConfigurationUIDataSupported)
				{
					object signals = null;
					// RetNotSupported is passed as an accepted result, and the list is logged as
					// JSON only on RetOK.
					IMC2RetParam imc2RetParam = base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdGetListOfSignals, 0, ref signals, new IMC2RetParam[] { IMC2RetParam.RetNotSupported });
					if (imc2RetParam == IMC2RetParam.RetOK)
					{
						AutoRealEarHelper.LogMessage("IMCRemLaunchOperation.OnData: Supported signals = " + Newtonsoft.Json.JsonConvert.SerializeObject(signals));
					}
					object measurementTypes = null;
					imc2RetParam = base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdGetSupportedMeasurementTypes, 0, ref measurementTypes, new IMC2RetParam[] { IMC2RetParam.RetNotSupported });
					if (imc2RetParam == IMC2RetParam.RetOK)
					{
						AutoRealEarHelper.LogMessage("IMCRemLaunchOperation.OnData: Supported measurement types = " + Newtonsoft.Json.JsonConvert.SerializeObject(measurementTypes) + ".");
					}
				}
				// Ends the operation whether or not the feature queries ran or succeeded.
				base.End(data.StatusText, null);
			}
		}
	}
}
