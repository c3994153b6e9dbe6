/*
 * Runs one start-fitting step that brings each active device's stored device name, patient name
 * and catalog parameter in line with the application's values. EnterAsync starts one task per
 * device, waits for all of them, and then always moves on to CheckForInvalidAudiogramState. Each
 * device task reads the three parameters, queues only the values that differ, and writes them in
 * one task. It then refreshes that side's contexts. When the DoNotPersonalizeAidWhenReading
 * setting is on, no patient name is passed, so the names are left alone but the catalog is still
 * checked.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    ///  Writes the patient name, device name and the catalog used for the fitting to each device when they differ
    /// from what the device currently holds.
    /// </summary>
    public class SetWiredPropertiesState : StartFittingStateBase
    {
        /// <summary>
        ///  Creates a new <see cref="SetWiredPropertiesState"/>.
        /// </summary>
        public SetWiredPropertiesState(IStartFittingStateMachine stateMachine) : base(stateMachine)
        {
        }

        /// <inheritdoc/>
        public override async Task<StartFittingStateBase> EnterAsync()
        {
            // A missing setting counts as false, so names are written unless the setting is
            // explicitly true.
            bool noPatientName = AppConfigSettings.GetAppSettingBool("DoNotPersonalizeAidWhenReading") ?? false;

            List<Task> assignTasks = new List<Task>();
            foreach (var deviceModel in StateMachine.ActiveDeviceModels)
            {
                // The tasks run concurrently; awaiting Task.WhenAll rethrows a device's failure
                // once all have finished, so no next state is returned in that case.
                assignTasks.Add(SetPatientAndDeviceNamesAndCatalog(deviceModel, noPatientName ? null : CommUI.TargetPatientNameForHearingAids));
            }
            await Task.WhenAll(assignTasks);

            return StateMachine.StateFactory.CreateStartFittingState<CheckForInvalidAudiogramState>();
        }

        private async Task SetPatientAndDeviceNamesAndCatalog(IDeviceModel deviceModel, string? patientName)
        {
            // A device without firmware control is skipped entirely and nothing is written or
            // refreshed for it.
            if (deviceModel.FirmwareControl == null)
            {
                // FCP component hasn't read yet.
                return;
            }

            // Starts empty and collects only values that differ from the device, so an already
            // matching device triggers no write.
            DigitalInstrumentValues parameterValuesToWrite = new DigitalInstrumentValues(new Dictionary<ParameterIdentifier, object>());
            IDigitalParameterAccess? digitalParameterAccessAndCacheable = deviceModel.FirmwareControl?.GetComponent<IDigitalParameterAccess>();
            if (digitalParameterAccessAndCacheable != null)
            {
                var deviceNameParam = new ParameterIdentifier("FittingConfiguration", "DeviceName");
                var catalogUsedDuringLastFittingParameter = new ParameterIdentifier("Manufacturer", "CatalogUsedDuringLastFitting");
                var paramsToRead = new List<ParameterIdentifier> { deviceNameParam, Mda.PatientName, catalogUsedDuringLastFittingParameter };
                DigitalInstrumentValues currentParameterValues = await digitalParameterAccessAndCacheable.ReadValuesAsync(paramsToRead, true, true).ConfigureAwait(false);

                // The stored catalog value is unboxed as int; a value of another type would throw
                // InvalidCastException here.
                int catalogOfLastDeviceUpgrade = (int)currentParameterValues[catalogUsedDuringLastFittingParameter];

                // Fix patient name
                if (!string.IsNullOrWhiteSpace(patientName))
                {
                    // The device name is derived from the patient name, while the patient name
                    // itself is compared and stored unchanged.
                    string expectedDeviceName = patientName.ToValidDeviceName(); // Discard any non printable characters

                    string actualDeviceName = currentParameterValues[deviceNameParam].ToString()!;
                    string actualPatientName = currentParameterValues[Mda.PatientName].ToString()!;

                    // Invariant, case-insensitive comparison: a device holding "SMITH" when
                    // "smith" is expected gets no device name write.
                    if (!string.Equals(actualDeviceName, expectedDeviceName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        parameterValuesToWrite.Add(deviceNameParam, expectedDeviceName);
                    }

                    if (!string.Equals(actualPatientName, patientName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        parameterValuesToWrite.Add(Mda.PatientName, patientName);
                    }
                }

                // The catalog comparison does not depend on the patient name, so it runs even when
                // names are suppressed.
                if (NGDataUtils.GetCatalogId() != catalogOfLastDeviceUpgrade)
                {
                    parameterValuesToWrite.Add(catalogUsedDuringLastFittingParameter, NGDataUtils.GetCatalogId());
                }
            }

            // Only executed the task if we have something to write
            if (parameterValuesToWrite.Any())
            {
                // All collected changes for this side go to the device in a single write task.
                ICommunicationsTask serialNumberTask = new TaskWriteParameterChanges(deviceModel.Side, parameterValuesToWrite);
                await CommunicationsManager.TaskRunner.ExecuteTaskAsync(serialNumberTask).ConfigureAwait(false);

                // forcefully refresh contexts after patient name, with the way the comm stack currently works 
                // this is needed for latest values to be reflected (see exception stored in backlog if re-implementing at a later time)
                ICommunicationsTask refreshContextsTask = new TaskRefreshContexts(deviceModel.Side);
                // Runs only after the write completes, and only when something was written.
                await CommunicationsManager.TaskRunner.ExecuteTaskAsync(refreshContextsTask).ConfigureAwait(false);
            }
        }
    }
}
