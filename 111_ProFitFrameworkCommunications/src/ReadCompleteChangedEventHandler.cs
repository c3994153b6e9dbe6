/*
 * Delegate that is given only the side whose read-complete state changed.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications
{
    public delegate void ReadCompleteChangedEventHandler(Side side);
}
