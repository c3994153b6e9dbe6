/*
 * Disposes whatever inside a value implements IDisposable, and builds tooltip text that ends with
 * the translated name of a fitting side.
 */
using System;
using System.Collections;
using System.Globalization;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding;

internal static class AdjustmentBindingUtilities
{
    /// <summary>
    /// Only the elements are disposed, never the collection itself, and a value that is not
    /// enumerable is ignored. Elements that are not IDisposable are skipped by AttemptDispose.
    /// </summary>
    public static void AttemptDisposeAll(this object obj)
    {
        if (obj is IEnumerable collection)
        {
            foreach (object item in collection)
            {
                AttemptDispose(item);
            }
        }
    }
    
    public static void AttemptDispose(this object obj)
    {
        (obj as IDisposable)?.Dispose();
    }

    /// <summary>
    /// A null text stays null instead of becoming just the side name. Otherwise the text and the
    /// side name are joined with one space under the current culture.
    /// </summary>
    public static string GetToolTipText(string toolTipTextWithoutSide, FittingSide side)
    {
        if (toolTipTextWithoutSide == null)
        {
            return null;
        }

        return string.Format(
            CultureInfo.CurrentCulture,
            "{0} {1}",
            toolTipTextWithoutSide,
            GetSideText(side));
    }

    /// <summary>
    /// Any side without a case here, such as None, gives an empty string, so GetToolTipText then
    /// returns the text followed by a trailing space.
    /// </summary>
    public static string GetSideText(FittingSide side)
    {
        return side switch
        {
            FittingSide.Binaural => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Both),
            FittingSide.Right => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Right),
            FittingSide.Left => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Left),
            _ => string.Empty,
        };
    }
}
