using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;

namespace PRINOZO.FCP.Programmers.HiPro.Commands
{
    /// <summary>
    /// Sets the supply voltage the HI-PRO gives the attached devices.
    /// </summary>
    public class HiProSetOutputVoltageCommand
    {
        private readonly IHiProWrapper _hiPro;

        public HiProSetOutputVoltageCommand(IHiProWrapper hiPro)
        {
            _hiPro = hiPro.ThrowIfNull(nameof(hiPro));
        }

        public Task SetOutputVoltageAsync(int millivolts) => _hiPro.SetOutputVoltageAsync(millivolts);
    }
}
