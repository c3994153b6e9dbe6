using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Commands
{
    /// <summary>
    /// Exposes a method for getting the available channels used for programming.
    /// </summary>
    public interface IAvailableProgrammingChannelsCommand
    {
        /// <summary>
        /// Returns the channel numbers that can be used for programming.
        /// </summary>
        Task<ushort[]> GetAvailableProgrammingChannelsAsync();
    }
}
