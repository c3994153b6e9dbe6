/*
 * Contracts for option adjustments: a view model offers a set of choices and holds the selected
 * one. Each choice carries its name, group, index, taper, selection and preview flags, per-side
 * state and an optional child adjustment. The NG interfaces re-declare the choice list and the
 * selection with a typed Position.
 */
using ProFit.Framework.Components;
using System.Collections.Generic;

namespace ProFit.Controls.General.WPF
{
    public interface IOptionAdjustmentViewModel : System.IDisposable
    {
        bool IsAdjustmentActive { get; }
        bool IsEnabled { get; }

        IEnumerable<IOptionAdjustmentChoice> AvailableChoices { get; }

        IOptionAdjustmentChoice SelectedChoice { get; set; }

        bool ShouldDisplayBinaurally { get; }

        string BinauralDisplayText { get; }

    }

    public interface IOptionAdjustmentChoice 
    {
        string Name { get; }
        string GroupName { get; }
        object ID { get; }
        int Index { get; }
        bool IsEnabled { get; }
        double Taper { get; }

        bool IsSelected { get; set; }

        bool IsSelectionPreviewed { get;  set; }

        string ToolTip { get; }

        bool ShowExternalDescription { get; set; }

        FittingSide Side { get; set; }
        FittingSide SelectedSide { get; set; }
        FittingSide SidePreviewed { get; set; }

        IOptionAdjustmentViewModel ChildAdjustment { get; }

        void UnWireHandlers();
    }

    public interface NGIOptionAdjustmentViewModel<T> : IOptionAdjustmentViewModel
    {
        /// <summary>
        /// The new keyword hides the base members, so code that sees only
        /// IOptionAdjustmentViewModel gets the untyped versions, and implementations supply both.
        /// </summary>
        new IEnumerable<NGIOptionAdjustmentChoice<T>> AvailableChoices { get; }

        new NGIOptionAdjustmentChoice<T> SelectedChoice { get; set; }
    }

    public interface NGIOptionAdjustmentChoice<T> : IOptionAdjustmentChoice
    {
        T Position { get; }
    }
}
