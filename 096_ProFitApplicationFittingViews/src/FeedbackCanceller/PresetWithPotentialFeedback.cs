/*
 * Describes one preset by name, index and side, with a ReduceFeedback flag that starts as true;
 * its setters do not raise change notification.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    public class PresetWithPotentialFeedback : PropertyChangedViewModel
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public bool ReduceFeedback { get; set; } = true;
        public FittingSide Side { get; set; }
    }
}
