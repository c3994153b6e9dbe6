namespace ProFit.Application.FittingLogicCore.EventTransactions;

using System;
using System.Collections.Generic;

/// <summary>
/// Provides extension methods for <see cref="TransactionType"/>.
/// </summary>
public static class TransactionTypeExtensions
{
    /// <summary>
    /// Creation order runs FittingDataChangedSupression, Dormerex2EventSupression, Undo, SessionNotes.
    /// Only flags set in the value are returned, so an empty value yields nothing.
    /// </summary>
    public static IEnumerable<TransactionType> CreationOrder(this TransactionType value)
    {
        if (value.HasFlag(TransactionType.FittingDataChangedSupression))
        {
            yield return TransactionType.FittingDataChangedSupression;
        }

        if (value.HasFlag(TransactionType.Dormerex2EventSupression))
        {
            yield return TransactionType.Dormerex2EventSupression;
        }

        if (value.HasFlag(TransactionType.Undo))
        {
            yield return TransactionType.Undo;
        }

        if (value.HasFlag(TransactionType.SessionNotes))
        {
            yield return TransactionType.SessionNotes;
        }
    }

    /// <summary>
    /// Disposal order is not the reverse of creation order: undo closes before session notes, so a
    /// created undo item can be known when the note is decided, and both close while events are
    /// still suppressed.
    /// </summary>
    public static IEnumerable<TransactionType> DisposalOrder(this TransactionType value)
    {
        if (value.HasFlag(TransactionType.Undo))
        {
            yield return TransactionType.Undo;
        }

        if (value.HasFlag(TransactionType.SessionNotes))
        {
            yield return TransactionType.SessionNotes;
        }

        if (value.HasFlag(TransactionType.Dormerex2EventSupression))
        {
            yield return TransactionType.Dormerex2EventSupression;
        }

        if (value.HasFlag(TransactionType.FittingDataChangedSupression))
        {
            yield return TransactionType.FittingDataChangedSupression;
        }
    }

    /// <summary>
    /// Gets each unique flag defined in a <see cref="TransactionType"/>.
    /// </summary>
    /// <param name="flags">A bitwise combination of enumeration values, to get the unique flags from.</param>
    /// <returns>An <see cref="IEnumerable{T}"/> for each flag defined in <see cref="TransactionType"/>.</returns>
    public static IEnumerable<TransactionType> GetUniqueFlags(this TransactionType flags)
    {
        // Composite members defined in the enum are returned as well as single bits whenever all
        // their bits are set.
        foreach (TransactionType flag in Enum.GetValues(typeof(TransactionType)))
        {
            // Continue if we are evaluating 0, or the flag is not set
            if (flag == 0 || !flags.HasFlag(flag))
            {
                continue;
            }

            yield return flag;
        }
    }

    /// <summary>
    /// Checks if any of a bitwise combination of enumeration values have a specified flag defined.
    /// </summary>
    /// <param name="value">A bitwise combination of enumeration values to check for the specified flag.</param>
    /// <param name="flag">The specified flag that might be defined in the bitwise combination.</param>
    /// <returns><see langword="true"/> if at least one of the enumeration values in the bitwise combination also has the specified flag defined.</returns>
    public static bool HasAnyFlag(this TransactionType value, TransactionType flag)
    {
        // True when any bit is shared; HasFlag needs every bit. Example: a value of Undo tested
        // against Undo | SessionNotes is true here but false with HasFlag.
        return (value & flag) != 0;
    }
}
