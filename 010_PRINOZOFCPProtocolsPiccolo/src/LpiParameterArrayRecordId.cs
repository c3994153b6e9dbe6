namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Records of an LPI parameter array: record 0 holds the working values.
    /// </summary>
    public enum LpiParameterArrayRecordId : ushort
    {
        Record0WorkingValues = 0,
    }
}
