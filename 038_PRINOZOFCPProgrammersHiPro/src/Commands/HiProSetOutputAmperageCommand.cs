/*
 * Holds the HI-PRO wrapper it is given at construction and passes each battery supply request
 * straight to it.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;

namespace PRINOZO.FCP.Programmers.HiPro.Commands
{
    /// <summary>
    /// Switches the HI-PRO's 50 mA battery supply on or off.
    /// </summary>
    public class HiProSetOutputAmperageCommand
    {
        private readonly IHiProWrapper _hiPro;

        public HiProSetOutputAmperageCommand(IHiProWrapper hiPro)
        {
            _hiPro = hiPro.ThrowIfNull(nameof(hiPro));
        }

        /// <summary>
        /// The wrapper's task is returned as is, so its result and any fault reach the caller
        /// unchanged.
        /// </summary>
        public Task<bool> SetEnable50mAbatAsync(bool enabled) => _hiPro.SetEnable50mAbatAsync(enabled);
    }
}
