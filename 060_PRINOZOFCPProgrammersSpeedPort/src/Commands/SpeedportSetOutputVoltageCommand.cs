using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;

namespace PRINOZO.FCP.Programmers.SpeedPort.Commands
{
    /// <summary>
    /// Sets the supply voltage the Speedport gives the attached devices, in millivolts.
    /// </summary>
    public class SpeedportSetOutputVoltageCommand
    {
        private readonly II2CProtocol _sdkProtocol;
        private readonly uint _loginToken;

        public SpeedportSetOutputVoltageCommand(II2CProtocol protocol, uint loginToken)
        {
            _sdkProtocol = protocol;
            _loginToken = loginToken;
        }

        public void SetOutputVoltage(ushort milliVolts)
        {
            _sdkProtocol.SetVoltage(_loginToken, milliVolts);
        }
    }
}
