/*
 * Base for connect tasks whose result is the opened IDeviceConnection, handled by the generic
 * status wrapper.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public abstract class TaskConnectToDeviceBase : CommunicationsTask<IDeviceConnection>
    {
        protected TaskConnectToDeviceBase(Side side) : base(side)
        { }
    }
}
