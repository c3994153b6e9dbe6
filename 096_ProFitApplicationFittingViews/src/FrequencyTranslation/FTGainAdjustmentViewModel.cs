/*
 * Builds the frequency-translation gain controls for one preset from each instrument's frequency
 * translation feature. CreateVM builds a position view model for each included side and a binaural
 * up/down view model. The per-side view models go to the base class, and the up/down view model is
 * kept here. IncrementCommand and DecrementCommand read CurrentSide to choose the left, right or
 * combined up/down adjustment whose command the view binds to. Dispose releases the up/down view
 * model and then calls the base Dispose.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
	#region Using Directives

	using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
	using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
	using PRINOZO.VirtualFitting.HearingAid;

    #endregion //Using Directives

	/// <summary>
	/// This class holds the VMs that control position memory for frequency translation
	/// </summary>
	public class FTGainAdjustmentViewModel : BinauralPositionMemoryAdjustmentViewModel
	{
		/// <summary>
        /// Left and Right are moved to the base class.  We want to keep the binaural up Down. (Intensity)  However, the base class's Undo is bound to the main control now
        /// so we will just store them in here
        /// </summary>
        UpDownBinauralAdjustmentViewModel _binauralUpDownAdjustmentViewModel;
		#region Constructors

        /// <summary>
		/// Constructor, accepts up to 2 position view models (left and right).
		/// </summary>
		/// <param name="leftVM">The left position VM</param>
		/// <param name="rightVM">The right position VM</param>
		/// <param name="binauralUpDownAdjustmentViewModel">The up down intensity binaural adjustment view model</param>
		/// <param name="side">The current side</param>
		public FTGainAdjustmentViewModel(IPositionAdjustmentViewModel leftVM, IPositionAdjustmentViewModel rightVM, UpDownBinauralAdjustmentViewModel binauralUpDownAdjustmentViewModel, FittingSide side)
			: base(leftVM, rightVM)
		{
			// IncrementCommand and DecrementCommand read CurrentSide on every get to decide which
			// up/down adjustment supplies the command.
			CurrentSide = side;
            _binauralUpDownAdjustmentViewModel = binauralUpDownAdjustmentViewModel;
            //Have the undo text flip for Increment and Decrement
            FlipIncreaseDecreaseUndoText = true;
		}

		/// <summary>
		/// Any of the three parts may be null. A side's position view model is null when SideHelper
		/// leaves that side out or its instrument has no frequency translation gain for the preset.
		/// The up/down view model is null when neither side yields an adjustment.
		/// </summary>
		public static FTGainAdjustmentViewModel CreateVM(IFittingInstrument leftFI, IFittingInstrument rightFI, int presetIndex, FittingSide currentSide, IEventTransactionManager eventTransactionManager)
		{
			SideHelper sideHelper = new SideHelper(currentSide);

			IPositionAdjustmentViewModel leftGainPositionVM = sideHelper.IsSideIncluded(FittingSide.Left) ? CreateSideGainPositionVM(FittingSide.Left, presetIndex, leftFI, UITranslator.GetString(ProFitStringKeys.GAIN)) : null;
			IPositionAdjustmentViewModel rightGainPositionVM = sideHelper.IsSideIncluded(FittingSide.Right) ? CreateSideGainPositionVM(FittingSide.Right, presetIndex, rightFI, UITranslator.GetString(ProFitStringKeys.GAIN)) : null;
			
			// Both this up/down view model and the position view models above look up the same
			// preset's FrequencyTranslationGain, so both kinds of control act on the same setting.
			UpDownBinauralAdjustmentViewModel binUDVM = CreateBinauralGainUpDownVM(leftFI, rightFI, presetIndex, currentSide, eventTransactionManager);

			return new FTGainAdjustmentViewModel(leftGainPositionVM, rightGainPositionVM, binUDVM, currentSide);
		}

		/// <summary>
		/// Returns null in two cases: the instrument does not support frequency translation, or the
		/// preset has no gain adjustment. Callers pass that null through instead of raising an
		/// error.
		/// </summary>
		private static IPositionAdjustmentViewModel CreateSideGainPositionVM(FittingSide side, int presetIndex, IFittingInstrument fittingInstrument, string tooltip)
		{
			if (!FrequencyTranslationViewModel.InstrumentSupportsFT(fittingInstrument))
			{
				return null;
			}

			IVirtualHearingAid virtualHearingAid = fittingInstrument.VirtualHearingAid;
			
			IAdjustment<int> gainAdjustment = GetFrequencyTranslationGainAdjustment(virtualHearingAid, presetIndex);

			if (gainAdjustment != null)
			{
				// Undo text uses the FT_GAIN label with the IncreaseDecrease style, the same as
				// the up/down path below, so both controls describe a change alike.
				AdjustmentUndoTextInfo undoTextInfo = new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.FT_GAIN),
					false,
					UndoTextTypeOption.IncreaseDecrease);

				//Tell session notes to note the gain changed
				SessionNotesAdjustmentDetails sessionNoteDetails = SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FrequencyLoweringGain,
					presetIndex);

				AdjustmentInfo<int> adjustmentInfo = new AdjustmentInfo<int>(gainAdjustment, presetIndex, undoTextInfo, sessionNoteDetails, true);

				return new FrequencyTranslationPositionAdjustmentViewModel(virtualHearingAid,
					side,
					adjustmentInfo,
					tooltip); 
			}

			return null;
		}

		/// <summary>
		/// Shared lookup for both the position path and the up/down path. It returns null when the
		/// hearing aid is missing, when the feature is unsupported, or when presetIndex is not
		/// among the feature's PresetIndexes. For example, presetIndex 3 against indexes {0, 1, 2}
		/// returns null and never reaches the preset indexer.
		/// </summary>
		private static IAdjustment<int> GetFrequencyTranslationGainAdjustment(IVirtualHearingAid virtualHearingAid, int presetIndex)
		{
			if (virtualHearingAid == null || !virtualHearingAid.IsComponentSupported<IFrequencyTranslationFeature>(false))
			{
				return null;
			}

			IFrequencyTranslationFeature feature = virtualHearingAid.GetComponent<IFrequencyTranslationFeature>();
			// Contains runs before the indexer so that an unknown preset index gives null rather
			// than a failed lookup.
			return feature.FeaturePresets.PresetIndexes.Contains(presetIndex)
				? feature.FeaturePresets[presetIndex].FrequencyTranslationGain
				: null;
		}
		

		/// <summary>
		/// Fills LeftAdjustment and RightAdjustment from whichever sides produce a view model. A
		/// combined adjustment is added only when both exist. If only the left side has one, the
		/// result holds LeftAdjustment and gets no combined adjustment here.
		/// </summary>
		private static UpDownBinauralAdjustmentViewModel CreateBinauralGainUpDownVM(IFittingInstrument leftFI, IFittingInstrument rightFI, int presetIndex, FittingSide currentSide, IEventTransactionManager eventTransactionManager)
		{
			IUpDownAdjustmentViewModel leftAdjustment = null;
			IUpDownAdjustmentViewModel rightAdjustment = null;

			SideHelper sideHelper = new SideHelper(currentSide);

			if (sideHelper.IsSideIncluded(FittingSide.Left))
			{
				// The empty tooltip base is handed straight to the factory's tooltip argument.
				leftAdjustment = CreateUpDownVM(leftFI, presetIndex, "");
			}

			if (sideHelper.IsSideIncluded(FittingSide.Right))
			{
				rightAdjustment = CreateUpDownVM(rightFI, presetIndex, "");
			}

			// Returns null instead of an empty container, so callers only need one null check to
			// know no gain control is available.
			if (rightAdjustment == null && leftAdjustment == null)
			{
				return null;
			}

			UpDownBinauralAdjustmentViewModel binauralAdjustmentVM = new UpDownBinauralAdjustmentViewModel()
			                                                         	{
			                                                         		LeftAdjustment = leftAdjustment,
			                                                         		RightAdjustment = rightAdjustment
			                                                         	};


			// The combined view model needs a pair, so it is built only when both sides exist. It
			// uses the transaction manager, which is used nowhere else in this class.
			if (rightAdjustment != null && leftAdjustment != null)
			{
				binauralAdjustmentVM.BinauralAdjustment = new LeftRightCombinedUpDownAdjustmentViewModel(eventTransactionManager, new Pair<IUpDownAdjustmentViewModel>(leftAdjustment, rightAdjustment));
			}
			return binauralAdjustmentVM;
		}

		private static IUpDownAdjustmentViewModel CreateUpDownVM(IFittingInstrument fi, int presetIndex, string tooltipBase)
		{
			if (!FrequencyTranslationViewModel.InstrumentSupportsFT(fi))
			{
				return null;
			}

			IAdjustment<int> gainAdjustment = GetFrequencyTranslationGainAdjustment(fi.VirtualHearingAid, presetIndex);

			if (gainAdjustment != null)
			{
				AdjustmentUndoTextInfo undoTextInfo = new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.FT_GAIN),
				                                                                 false,
				                                                                 UndoTextTypeOption.IncreaseDecrease);

				//Tell session notes to note the gain changed
				SessionNotesAdjustmentDetails sessionNoteDetails = SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FrequencyLoweringGain, presetIndex);
				AdjustmentInfo<int> adjustmentInfo = new AdjustmentInfo<int>(gainAdjustment, presetIndex, undoTextInfo, sessionNoteDetails, true);

				//Tell the factory to create a transactional VM
				UpDownAdjustmentViewModelFactory<int> vmFactory = new UpDownAdjustmentViewModelFactory<int>
				                                                  	{
				                                                  		UseTransactionalCommands = true
				                                                  	};

				return vmFactory.CreateUpDownAdjustmentViewModel(fi, adjustmentInfo, tooltipBase, null);
			}
			
			return null;
		}
		

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// The binaural gain adjustment up down view model
		/// </summary>
		public UpDownBinauralAdjustmentViewModel BinauralUpDownAdjustmentViewModel
		{
			get { return _binauralUpDownAdjustmentViewModel; }
		}

        /// <summary>
        /// Returns the combined adjustment's increment command unless CurrentSide is Left or Right,
        /// which switch to that side's own adjustment. It returns null when there is no up/down
        /// view model or the chosen adjustment is missing, such as a binaural side with only one
        /// aid supporting the feature.
        /// </summary>
        public ICommand IncrementCommand
		{
			get 
			{ 
				if(BinauralUpDownAdjustmentViewModel == null)
				{
					return null;
				}

				IUpDownAdjustmentViewModel vm = BinauralUpDownAdjustmentViewModel.BinauralAdjustment;
				switch (CurrentSide)
				{
					case FittingSide.Right:
						vm = BinauralUpDownAdjustmentViewModel.RightAdjustment;
						break;
					case FittingSide.Left:
						vm = BinauralUpDownAdjustmentViewModel.LeftAdjustment;
						break;
				}

				// BasicCommand is the plain ICommand taken from the adjustment's increment command
				// for binding.
				return vm != null ? vm.IncrementCommand.BasicCommand : null; 
			}
		}

		/// <summary>
		/// Returns a command for decrementing the primary adjustment or null if there is not one.
		/// </summary>
		public ICommand DecrementCommand
		{
			get
			{
				if (BinauralUpDownAdjustmentViewModel == null)
				{
					return null;
				}

				// Uses the same side selection as IncrementCommand, so both buttons always act on
				// the same adjustment.
				IUpDownAdjustmentViewModel vm = BinauralUpDownAdjustmentViewModel.BinauralAdjustment;
				switch (CurrentSide)
				{
					case FittingSide.Right:
						vm = BinauralUpDownAdjustmentViewModel.RightAdjustment;
						break;
					case FittingSide.Left:
						vm = BinauralUpDownAdjustmentViewModel.LeftAdjustment;
						break;
				}


				return vm != null ? vm.DecrementCommand.BasicCommand : null;
			}
		}

		public string IncrementToolTipText
		{
			get
			{
				// Joins two translated strings with a single space. The invariant culture only
				// affects the format call itself, not the translations.
				return string.Format(CultureInfo.InvariantCulture, "{0} {1}", UITranslator.GetString(ProFitStringKeys.FT_INCREASE_HIGH_FREQ_GAIN), UITranslator.GetString(ProFitStringKeys.GAIN));
			}
		}

		public string DecrementToolTipText
		{
			get
			{
				return string.Format(CultureInfo.InvariantCulture, "{0} {1}", UITranslator.GetString(ProFitStringKeys.FT_DECREASE_HIGH_FREQ_GAIN), UITranslator.GetString(ProFitStringKeys.GAIN));
			}
		}
		#endregion Public Properties

		#region Public Methods
		/// <summary>
		/// Releases the stored up/down view model before base.Dispose(). Setting the field to null
		/// makes a second Dispose skip it, and the command properties then return null.
		/// </summary>
		public override void Dispose()
		{
			if (_binauralUpDownAdjustmentViewModel != null)
			{
				AdjustmentBindingUtilities.AttemptDispose(_binauralUpDownAdjustmentViewModel);
				_binauralUpDownAdjustmentViewModel = null;
			}

			base.Dispose();
		}
		#endregion Public Methods
    }
}
