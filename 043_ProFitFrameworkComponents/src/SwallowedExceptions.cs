namespace ProFit.Framework.Components
{
    /// <summary>
    /// Known places where an exception is swallowed on purpose; logged through
    /// <see cref="IBasicLog.SwallowedExceptionDebug(object, System.Exception)"/>.
    /// </summary>
    public enum SwallowedExceptions
    {
        PatientBaseContextMenu,
    }
}
