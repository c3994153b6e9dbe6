/*
 * Shares tinnitus hover and selection state as per-index boolean lists. Changes are announced
 * through the two Fire methods, and the selection one names the table or the graph as the source.
 * A SelectionCleared event and a SuppressEvents flag complete the contract.
 */
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Tinnitus
{
    public interface ITinnitusCuesMediator
    {
        event EventHandler HoveredIndexesChanged;
        event SelectionChangedHandler SelectedIndexesChanged;
        event EventHandler SelectionCleared;
        List<bool> HoveredIndexes { get; set; }
        List<bool> SelectedIndexes { get; set; }
        bool SuppressEvents { get; set; }
        void FireHoveredIndexesChanged();
        void FireSelectedIndexesChanged(TinnitusSelectionChangedSource source);
    }
}
