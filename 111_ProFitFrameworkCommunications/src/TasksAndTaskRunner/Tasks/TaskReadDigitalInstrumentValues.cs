/*
 * Reads digital parameter values from the hearing instrument on the task's side. It looks up that
 * side's device model, takes the digital parameter access component from its firmware control, and
 * reads through it: all values in one synchronous call when no identifiers were given, or only the
 * listed ones asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// Reads digital instrument values.
    /// </summary>
    public class TaskReadDigitalInstrumentValues : CommunicationsTask<DigitalInstrumentValues>
    {
        /// <summary>
        /// Null selects the ReadValues overload that takes no identifier list.
        /// </summary>
        private readonly IEnumerable<ParameterIdentifier> _parameterIdentifiers;

        public TaskReadDigitalInstrumentValues(Side side, IEnumerable<ParameterIdentifier> parameterIdentifiers = null)
            : base(side)
        {
            _parameterIdentifiers = parameterIdentifiers;
        }

        public override bool IsWriteTask => false;

        /// <summary>
        /// Performs the task.
        /// </summary>
        /// <param name="taskDataProvider">Provides model/device info needed by the task.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><see cref="Task"/> representing this task.</returns>
        protected override async Task<DigitalInstrumentValues> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider,
                                                                                    CancellationToken cancellationToken)
        {
            var deviceModel = taskDataProvider.GetDeviceModel(Side);
            var deviceFirmCtrl = deviceModel.FirmwareControl;
            var digitalParameterAccess = deviceFirmCtrl.GetComponent<IDigitalParameterAccess>();
            // A missing component raises a generic exception rather than yielding an empty result.
            if (digitalParameterAccess != null)
            {
                // The null case runs synchronously on the current thread. An empty list is still
                // non-null, so it takes the asynchronous path with no identifiers.
                return _parameterIdentifiers is null
                           ? digitalParameterAccess.ReadValues(true, true)
                           : await digitalParameterAccess.ReadValuesAsync(_parameterIdentifiers, true, true).ConfigureAwait(false);

            }
            else
                throw new Exception("Failed to read parameters from the FirmwareControl's DigitalParameterAccess");

        }
    }
}
