/*
 * Root of the sub-service hierarchy; its null NeedsToRunAfter is overridden with predecessor
 * types.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Fitting.Services.Framework;
using System;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation;

public abstract class SwapFitSubServiceBase : ISwapFitSubService
{
    public virtual System.Collections.Generic.IReadOnlyList<Type>? NeedsToRunAfter => null;
}
