namespace ProFit.Setup.Uninstall
{
    /// <summary>
    /// The low bits 0–7 give the action type and the 0x30 bits give the source. They are OR-ed
    /// together, for example Exe | Property = 0x32.
    /// </summary>
    internal enum MsiCustomActionType
    {
        Dll = 0x00000001, // Target = entry point name
        Exe = 0x00000002, // Target = command line args
        TextData = 0x00000003, // Target = text string to be formatted and set into property
        JScript = 0x00000005, // Target = entry point name, null if none to call
        VBScript = 0x00000006, // Target = entry point name, null if none to call
        Install = 0x00000007, // Target = property list for nested engine initialization 

        /// <summary>
        /// BinaryData is 0, meaning no source bits are set, so HasFlag(BinaryData) is always true.
        /// </summary>
        BinaryData = 0x00000000, // Source = File.File, ignore Action.Key, Target = entry point name 
        SourceFile = 0x00000010, // Source = Property holding file name, Target = File.File, overrides Binary.Data option 
        Directory = 0x00000020, // Source = Property holding folder name, Target = Directory.Directory, overrides File.File option 
        Property = 0x00000030, // Source = Property holding file name, Target = property to be set, if immediate then value is literal

        Continue = 0x00000040, // ignore action return status, continue running 
        Async = 0x00000080, // run asynchronously 

        /// <summary>
        /// FirstSequence and OncePerProcess reuse 0x100 and 0x200 with Rollback and Commit. Which
        /// meaning applies depends on whether InScript (0x400) is also set.
        /// </summary>
        FirstSequence = 0x00000100, // skip if UI sequence already run 
        OncePerProcess = 0x00000200, // skip if UI sequence already run
        /// <summary>
        /// ClientRepeat is FirstSequence | OncePerProcess, that is 0x100 | 0x200.
        /// </summary>
        ClientRepeat = 0x00000300, // run on client repeating records for first sequence, run on server for second sequence
        InScript = 0x00000400, // queue for execution within script

        // in this mode MsiDoAction(Commit) runs rollback actions and MsiEndTransaction runs commit actions 
        Rollback = 0x00000100, // in conjunction with InScript set indicates a rollback action
        Commit = 0x00000200, // in conjunction with InScript set indicates a commit action

        NoImpersonate = 0x00000800, // no impersonation for any of the options, regardless of script impersonation flag
        TSAware = 0x00004000, // this EXE and all child processes are availble in a TS session
        Type64BitScript = 0x00001000, // JScript or VBScript should run 64bit
        HideTarget = 0x00002000, // do not record action in exe target log table
    }
}
