/*
 * Commits pending parameter writes from one side's firmware control to the device. Before the
 * commit it can stage a set of modeled values, written with the read-only mirrored option. When
 * there is no firmware control or it has no IDigitalParameterAccess component, the task does
 * nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;
using DigitalInstrumentValues = PRINOZO.Common.ComponentFramework.Data.DigitalInstrumentValues;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskWriteParameterChanges : CommunicationsTask
    {
        #region Constructor

        public TaskWriteParameterChanges(Side side, DigitalInstrumentValues readOnlyModeledInstrumentValues = null)
            : base(side)
        {            
            _readOnlyModeledInstrumentValues = readOnlyModeledInstrumentValues;
        }

        #endregion

        #region Overrides

        public override bool IsWriteTask
        {
            get { return true; }
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var firmwareControl = taskDataProvider.GetFirmwareControl(Side);

            var parameterAccess = firmwareControl?.GetComponent<IDigitalParameterAccess>();
            if (parameterAccess != null)
            {
                if (_readOnlyModeledInstrumentValues != null)
                {
                    // Staged before the commit below so these values are included in it.
                    parameterAccess.WriteValues(_readOnlyModeledInstrumentValues, MirroredParameterOption.ReadOnly, true);
                }

                await parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
            }
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Null by default, in which case only writes already pending are committed.
        /// </summary>
        private readonly DigitalInstrumentValues _readOnlyModeledInstrumentValues;

        #endregion
    }
}
