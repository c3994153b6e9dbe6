/*
 * Opens the programmer connection through the provider's programmer info and returns it to the
 * caller.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskOpenProgrammerConnection : CommunicationsTask<IProgrammerConnection>
    {
        /// <summary>
        /// The side is fixed to Left; the execution never reads Side.
        /// </summary>
        public TaskOpenProgrammerConnection()
            : base(Side.Left)
        {
        }

        public override bool IsWriteTask => false;

        protected override async Task<IProgrammerConnection> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = new CancellationToken())
        {
            return await taskDataProvider.ProgrammerInfo.OpenProgrammerAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false regardless of the provider's state, replacing the base check for this
        /// task, which opens the programmer itself.
        /// </summary>
        public override bool CheckForDisconnection(ICommunicationsTaskDataProvider taskDataProvider)
        {
            return false;
        }
    }
}
