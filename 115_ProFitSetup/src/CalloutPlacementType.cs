/*
 * Lists the placement choices for a callout, where zero means no placement.
 */
using System.Runtime.CompilerServices;

namespace ProFit.Setup;

public enum CalloutPlacementType
{
    None = 0,
    LeftRight = 1,
    TopBottom = 2
}
