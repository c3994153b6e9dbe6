namespace ProFitStringEnums;

/// <summary>
/// Keys of the application's internal message strings (the memory, undo-file and offline patient
/// messages); a member's name is its key in the translation data. Holds the keys that the
/// application's files ask for.
/// </summary>
public enum ProFitStringInt
{
    CannotAccessSystemDirectory,
    CannotUseUndo,
    InvalidSerializationArguments,
    MayBeCausedBy,
    MemoryError,
    MultipleOfflinePatientsForSearchParameters,
    NoOfflinePatientsForSearchParameters,
    UndoFileCannotBeWritten,
}
