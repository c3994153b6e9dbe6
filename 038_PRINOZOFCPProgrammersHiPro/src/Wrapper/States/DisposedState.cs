namespace PRINOZO.FCP.Programmers.HiPro.Wrapper.States
{
    /// <summary>
    /// Final state after Dispose: every call falls through to the base class and throws
    /// InvalidOperationException.
    /// </summary>
    internal class DisposedState : HiProWrapperState
    {
        public DisposedState()
        {
        }

        // No methods to override, since all are unsupported.
    }
}
