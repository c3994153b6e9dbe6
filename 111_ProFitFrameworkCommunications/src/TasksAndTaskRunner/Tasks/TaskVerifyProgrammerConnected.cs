/*
 * Checks that a programmer is attached and responding, for both sides at once. The result is false
 * when the data provider has no programmer connection, and otherwise it is whatever the ping
 * returns. Because of the short-circuit, no ping is sent without a connection.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskVerifyProgrammerConnected : CommunicationsTask<bool>
    {
        #region Constructor

        public TaskVerifyProgrammerConnected()
            : base(PRINOZO.Common.ComponentFramework.Data.Side.Both)
        {
        }

        #endregion

        #region Overrides

        protected override async Task<bool> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var programmerConnection = taskDataProvider.ProgrammerConnection;
            return programmerConnection != null && await programmerConnection.PingAsync().ConfigureAwait(false);
        }

        public override bool IsWriteTask => false;

        #endregion
    }
}
