/*
 * Contract for setting and reading a one-byte frequency band asynchronously.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Commands
{
    public interface IFrequencyBandCommand
    {
        Task SetFrequencyBandAsync(byte band);
        Task<byte> GetFrequencyBandAsync();
    }
}
