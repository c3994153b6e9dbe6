using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Commands
{
    public interface IPowerCycleAttachedDevicesCommand
    {
        /// <summary>
        /// Switches the supply of the attached devices off and on again, so they restart.
        /// </summary>
        void PowerCycleAttachedDevices();

        Task PowerCycleAttachedDevicesAsync();
    }
}
