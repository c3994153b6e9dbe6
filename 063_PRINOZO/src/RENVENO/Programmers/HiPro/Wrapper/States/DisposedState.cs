/*
 * Final state Dispose gives a wrapper; it overrides no base operation.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.RENVENO.Programmers.HiPro.Wrapper.States
{
    internal class DisposedState : HiProWrapperState
    {
        public DisposedState() 
        {
        }
    }
}
