/*
 * Reads modeled acoustic parameter values from the side's firmware through its
 * IAcousticParameterAccess component. With no identifier list it uses the synchronous ReadValues
 * overload. With a list, even an empty one, it awaits ReadValuesAsync for those identifiers. Both
 * calls pass true, true.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.Acoustics.Parameters;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskReadModeledInstrumentValues : CommunicationsTask<ModeledInstrumentValues>
    {
        /// <summary>
        /// Null selects the synchronous read without identifiers; otherwise the sequence is kept as
        /// given.
        /// </summary>
        private readonly IEnumerable<ParameterIdentifier>? _parameterIdentifiers;

        public TaskReadModeledInstrumentValues(Side side, IEnumerable<ParameterIdentifier>? parameterIdentifiers = null)
            : base(side)
        {
            _parameterIdentifiers = parameterIdentifiers;
        }

        public override bool IsWriteTask => false;

        protected override async Task<ModeledInstrumentValues> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IAcousticParameterAccess acousticParameterAccess = taskDataProvider.GetDeviceModel(Side).FirmwareControl.GetComponent<IAcousticParameterAccess>();
            if (acousticParameterAccess != null)
            {
                if (_parameterIdentifiers == null)
                {
                    return acousticParameterAccess.ReadValues(true, true);
                }

                return await acousticParameterAccess.ReadValuesAsync(_parameterIdentifiers, true, true).ConfigureAwait(false);
            }

            // A missing component throws a plain Exception instead of returning empty values.
            throw new System.Exception("Failed to read parameters from the FirmwareControl's AcousticParameterAccess");
        }
    }
}
