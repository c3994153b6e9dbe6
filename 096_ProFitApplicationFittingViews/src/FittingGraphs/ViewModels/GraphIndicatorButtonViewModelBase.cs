using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
	/// <summary>
	/// Base class for the buttons placed on a fitting graph. Each one is bound to a single Side and
	/// hides itself on a CROS transmitter side.
	/// </summary>
	public abstract class GraphIndicatorButtonViewModelBase : BinauralFittingViewModel, IButtonViewModel
    {
        #region Constructors

        protected GraphIndicatorButtonViewModelBase(IFittingViewModelContext context) : base(context)
        {
        }

        #endregion

        #region Properties

        [Import]
        public Side Side { get; set; }

        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        [Import, System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
            Justification = "Per Fri 27-Apr-2018 Tech Team decision for BugNo<23724> discussion. This resolves Warning 'CodeAnalysis - CA1822'.")]
        private IShowingGraphIndicatorButtons ShowingGraphIndicatorButtons { get; set; }

        /// <summary>
        /// Instruments is indexed by the imported Side, so Side must be composed before this is
        /// read.
        /// </summary>
        public IFittingInstrument FittingInstrument => Instruments[Side];

        /// <summary>
        /// Derived classes add their conditions to this one. They should keep combining with
        /// base.IsAvailable so that the CROS and global-visibility rules still apply.
        /// </summary>
        public virtual bool IsAvailable => !CrosTransmitterSide.IsSideIncluded(Side) && ShowingGraphIndicatorButtons.ShowingGraphIndicatorButtons;

        public abstract ICommand Command { get; }

        public virtual string Caption => null;

        public virtual string ToolTip => null;

        public abstract string AutomationId { get; }

        #endregion

        #region Instance Members

        /// <summary>
        /// Called when the view becomes active, this intended for "base" viewmodels to initialize resources when they
        /// become active.  Any derived viewmodels overriding this method probably want to call it on their base when done.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            // Availability and tooltip are re-announced on activation because the global
            // visibility may have changed while the view was inactive.
            ShowingGraphIndicatorButtons.ShowingGraphIndicatorButtonsChanged += ShowingGraphIndicatorButtons_ShowingGraphIndicatorButtonsChanged;
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(ToolTip));
        }

        /// <summary>
        /// Called when the view is made inactive, this intended for "base" viewmodels to free resources when the associated
        /// view is no longer visible.  Any derived viewmodels overriding this method probably want to call it on their
        /// base when done.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();
            ShowingGraphIndicatorButtons.ShowingGraphIndicatorButtonsChanged -= ShowingGraphIndicatorButtons_ShowingGraphIndicatorButtonsChanged;
        }

        #endregion

        #region Event Handlers

        private void ShowingGraphIndicatorButtons_ShowingGraphIndicatorButtonsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(ToolTip));
        }

        #endregion
    }
}
