namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    /// <summary>
    /// Two-byte result codes from the dongle. UnexpectedResponse and Unknown sit at the top of the
    /// range, apart from the other codes.
    /// </summary>
    public enum ProtocolErrorId : ushort
    {
        Success = 0x0000,   //0
        InvalidParameter = 0x0180,  //384
        ProgrammerInWrongState = 0x0181,    //385
        OutOfMemory = 0x0182,    //386
        NotImplemented = 0x0183,    //387
        CommandNotRecognized = 0x0184,    //388
        ProcedureTimeout = 0x0185,    //389
        InvalidConnectionHandle = 0x0186,    //390
        UnderflowOrOverflowError = 0x0187,    //391
        UserAttributeApi = 0x0188,    //392
        CommandTooLong = 0x018A,    //394 - this will not normally happen as we'll catch any too-large payloads, but its nice to check for, too.
        BondStoreAtCapacity = 0x018B, //395 - if we use a LOT of bonds, there's not actually space for it to store them.  This may not come up with our scope, but who knows.
        UnexpectedResponse = 0xFFFE,    //65534
        Unknown = 0xFFFF
    }
}
