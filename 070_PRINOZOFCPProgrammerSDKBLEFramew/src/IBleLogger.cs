namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    /// <summary>
    /// Writes a line of BLE activity, prefixed with the logging class and calling member.
    /// </summary>
    public interface IBleLogger
    {
        string Log(string log, [System.Runtime.CompilerServices.CallerMemberName] string method = "");
    }
}
