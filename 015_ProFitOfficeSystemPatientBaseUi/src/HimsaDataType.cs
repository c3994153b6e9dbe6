namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Data type codes of the office system's session actions (the codes ItemRecordType gives).
    /// </summary>
    public static class HimsaDataType
    {
        public const short Audiogram = (short)ProFit.OfficeSystem.Interface.ItemRecordType.Audiogram;
    }
}
