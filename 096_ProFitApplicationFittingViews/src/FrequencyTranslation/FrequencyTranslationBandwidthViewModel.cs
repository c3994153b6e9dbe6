/*
 * Backs a view for the frequency-lowering bandwidth setting of one preset on the left, right or
 * both instruments. The constructor finds the bandwidth adjustment of each included side's
 * frequency translation feature at the given preset index. It wraps each one in a position view
 * model and combines the two in one binaural view model exposed as Adjustments. Slider commands
 * write integer positions into the per-side view models. The begin and end commands bracket a drag
 * in a binaural event transaction and record the starting and ending positions for session notes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
    public class FrequencyTranslationBandwidthViewModel : IDisposable, INotifyPropertyChanged
    {
        readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;
        FittingSide _currentSide;
        BinauralPositionMemoryAdjustmentViewModel _adjustments;
        /// <summary>
        /// -1 stands for no preset, and GetBandwidthAdjustment returns null for any negative index;
        /// the constructor always overwrites it.
        /// </summary>
        readonly int _presetIndex				= -1;

        public FrequencyTranslationBandwidthViewModel(IReadOnlyPair<IFittingInstrument> instruments, int presetIndex, FittingSide currentSide)
        {
            _fittingInstruments = instruments;
            // Must be assigned before the GetBandwidthAdjustment calls below, because they read
            // _presetIndex rather than the parameter.
            _presetIndex = presetIndex;
			// Goes through the property, so PropertyChanged is raised, though no handler can be
			// attached yet.
			CurrentSide = currentSide;

			// The cast requires the session's fitting controller to be a Controller<FittingModel>;
			// its data manager is kept for opening event transactions in AdjustmentSequenceBegins.
			var fittingModel = ((Controller<FittingModel>)AppController.Instance.SessionController.FittingController).Model;
			_fittingDataManager = fittingModel.FittingDataManager;

			// Stays null when the left side is excluded or the left instrument has no bandwidth
			// adjustment for this preset; the binaural view model then receives null for that
			// side.
			IPositionAdjustmentViewModel leftAdj = null;

            if (CurrentSide.IsSideIncluded(FittingSide.Left))
            {
                //Get Adjustments
                var leftVHA = _fittingInstruments[Side.Left].VirtualHearingAid;
                var leftAdjustment = GetBandwidthAdjustment(leftVHA);

				if (leftAdjustment != null)
				{
					// The environments adjustment of the same preset is passed alongside the
					// bandwidth adjustment, and the session notes details tag changes as frequency
					// lowering bandwidth for this preset.
					var presetEnvironmentAdjustment = PresetUtils.GetEnvironmentsAdjustment(leftVHA, presetIndex);
					var leftAdjustmentInfo = new AdjustmentInfo<int>(leftAdjustment, string.Empty, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FrequencyLoweringBandwidth, presetIndex));
					leftAdj = new PositionAdjustmentViewModel<int>(leftVHA, FittingSide.Left,
																	leftAdjustmentInfo,
																	UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADJ_FTBandwidth),
																	presetEnvironmentAdjustment);
				}
            }

            // Built the same way as the left side, with the same null cases.
            IPositionAdjustmentViewModel rightAdj = null;

            if (CurrentSide.IsSideIncluded(FittingSide.Right))
            {
                //Get Adjustments
                var rightVHA = _fittingInstruments[Side.Right].VirtualHearingAid;
                var rightAdjustment = GetBandwidthAdjustment(rightVHA);

				if (rightAdjustment != null)
				{
					var presetEnvironmentAdjustment = PresetUtils.GetEnvironmentsAdjustment(rightVHA, presetIndex);
					var rightAdjustmentInfo = new AdjustmentInfo<int>(rightAdjustment, string.Empty, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FrequencyLoweringBandwidth, presetIndex));
					rightAdj = new PositionAdjustmentViewModel<int>(rightVHA, FittingSide.Right,
																	rightAdjustmentInfo,
																	UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADJ_FTBandwidth),
																	presetEnvironmentAdjustment);
				}
			}

            // CurrentSide is copied into the binaural view model once, here.
            Adjustments = new BinauralPositionMemoryAdjustmentViewModel(leftAdj, rightAdj)
            {
                CurrentSide = CurrentSide
            };
        }

		/// <summary>
		/// Releases the binaural view model once; a second call finds Adjustments null and does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if (Adjustments != null)
			{
				AdjustmentBindingUtilities.AttemptDispose(Adjustments);
				Adjustments = null;
			}
		}

        #region INPC

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion

        #region Private Helpers
        /// <summary>
        /// Picks the adjustment that sets the slider range: Binaural prefers the right instrument
        /// and falls back to the left one when the right has none, and any other side value gives
        /// null.
        /// </summary>
        IAdjustment<int> GetTranslatedRangeAdjustment(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Right:
                    return GetBandwidthAdjustment(_fittingInstruments[Side.Right].VirtualHearingAid);
                case FittingSide.Left:
                    return GetBandwidthAdjustment(_fittingInstruments[Side.Left].VirtualHearingAid);
                case FittingSide.Binaural:
                    return GetBandwidthAdjustment(_fittingInstruments[Side.Right].VirtualHearingAid) ?? GetBandwidthAdjustment(_fittingInstruments[Side.Left].VirtualHearingAid);
                default:
                    return null;
            }
        }

        /// <remarks>Caller could return null, so add a check to make sure the adjustment isn't null</remarks>
        IAdjustment<int> GetBandwidthAdjustment(PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha)
        {
            // Null unless the preset index is non-negative, the hearing aid exists, it supports
            // the frequency translation feature and that feature has a preset at _presetIndex;
            // with presets 0 to 3 and _presetIndex 5, the result is null.
            IAdjustment<int> adjustment = null;

            if (_presetIndex >= 0 && vha != null && vha.IsComponentSupported<PRINOZO.VirtualFitting.Features.FrequencyTranslation.IFrequencyTranslationFeature>())
            {
                PRINOZO.VirtualFitting.Features.FrequencyTranslation.IFrequencyTranslationFeature component = vha.GetComponent<PRINOZO.VirtualFitting.Features.FrequencyTranslation.IFrequencyTranslationFeature>();

                if (component.FeaturePresets.PresetIndexes.Contains(_presetIndex))
                {
                    adjustment = component.FeaturePresets[_presetIndex].FrequencyTranslationBandwidth;
                }
            }
			
			return adjustment;
        }
        #endregion

        #region Accessors

        /// <summary>
        /// Setting raises PropertyChanged but does not touch Adjustments.CurrentSide.
        /// </summary>
        public FittingSide CurrentSide
        {
            get { return _currentSide; }
            set { _currentSide = value; OnPropertyChanged("CurrentSide"); }
        }

        /// <summary>
        /// Key of the last enabled entry in the order ToOrderedEnumerable gives, or 0 when the
        /// current side has no adjustment; with ascending keys 0 to 6 where 5 and 6 are disabled,
        /// this is 4. If an adjustment exists but no entry is enabled, Last throws
        /// InvalidOperationException.
        /// </summary>
        public int MaxPos
        {
            get
            {
                var adjustment = GetTranslatedRangeAdjustment(CurrentSide);
                if (adjustment != null)
                {
					return adjustment.PositionMap.ToOrderedEnumerable().Last(kvPair => kvPair.Value.Enabled).Key;
                }

                return 0;
            }
        }

        /// <summary>
        /// Fixed at 0 whatever the side or adjustment.
        /// </summary>
        public int MinPos
        {
            get
            {
                return 0;
            }
        }

		public BinauralPositionMemoryAdjustmentViewModel Adjustments
		{
			get
			{
				return _adjustments;
			}
			set
			{
				_adjustments = value;
				OnPropertyChanged("Adjustments");
			}
		}

		/// <summary>
		/// Reads through Adjustments, so Adjustments must be non-null.
		/// </summary>
		public IPositionAdjustmentViewModel LeftAdjustment
		{
			get
			{
				return Adjustments.LeftAdjustment;
			}
		}

		public IPositionAdjustmentViewModel RightAdjustment
		{
			get
			{
				return Adjustments.RightAdjustment;
			}
		}

		#endregion

        #region WPF Support

        /// <summary>
        /// A new command is created on each read. It acts only when the parameter is a boxed
        /// double, and Convert.ToInt32 rounds to nearest with ties to even, so 2.5 becomes 2 and
        /// 3.5 becomes 4; a null left view model makes it a no-op.
        /// </summary>
        public ICommand LeftValueChanged
        {
            get
            {
                return new DelegateCommand(obj =>
                {
                    if (obj is double)
                    {
                        var index = System.Convert.ToInt32(obj, CultureInfo.InvariantCulture);
						if (LeftAdjustment != null)
						{
							LeftAdjustment.Value = index;
						}
                    }
                });
            }
        }

        /// <summary>
        /// Same as LeftValueChanged, for the right view model.
        /// </summary>
        public ICommand RightValueChanged
        {
            get
            {
                return new DelegateCommand(obj =>
                {
                    if (obj is double)
                    {
                        var index = System.Convert.ToInt32(obj, CultureInfo.InvariantCulture);
						if (RightAdjustment != null)
						{
							RightAdjustment.Value = index;
						}
                    }
                });
            }
        }

		/// <summary>
		/// Opens a binaural event transaction and records, for each enabled side included in
		/// CurrentSide, its localized and normalized position strings and its position indices.
		/// AdjustmentSequenceEnds compares against these, so it must run after this command. Sides
		/// not taken, or whose view model is not an ISessionNotesProvider, keep null entries.
		/// </summary>
		public ICommand AdjustmentSequenceBegins
		{
			get
			{
				return new DelegateCommand(obj =>
				{
					_transactionContext = new EventTransactionContext(TransactionType.BinauralAdjustment);
					// The returned disposable stays open until AdjustmentSequenceEnds disposes it.
					_transactionDisposable = _fittingDataManager.CreateBinauralEventTransaction(_transactionContext);

					_initialLocalizedPositionStrings = new Pair<string>();
					_initialNormalizedPositionStrings = new Pair<string>();
					_initialPositionIndices = new Pair<List<int>>();

					var upDownAdjustmentViewModels = new Pair<IPositionAdjustmentViewModel>();

					if (LeftAdjustment != null && LeftAdjustment.IsEnabled && CurrentSide.IsSideIncluded(Side.Left))
					{
						upDownAdjustmentViewModels[Side.Left] = LeftAdjustment;
					}
					if (RightAdjustment != null && RightAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Right))
					{
						upDownAdjustmentViewModels[Side.Right] = RightAdjustment;
					}

					upDownAdjustmentViewModels.ForEachSide((positionAdjustmentViewModel, side) =>
					{
						var sessionNotesProvider = positionAdjustmentViewModel as ISessionNotesProvider;
						if (sessionNotesProvider != null)
						{
							_initialLocalizedPositionStrings[side] = sessionNotesProvider.GetCurrentPositionString(false);
							_initialNormalizedPositionStrings[side] = sessionNotesProvider.GetCurrentPositionString(true);
							_initialPositionIndices[side] = sessionNotesProvider.GetCurrentPositionIndices();
						}
					});
				});
			}
		}

		/// <summary>
		/// Compares each side's first position index now with the one recorded at the start and
		/// marks the sides that changed. It builds the event description and direction, updates the
		/// transaction context, and then closes the transaction.
		/// </summary>
		public ICommand AdjustmentSequenceEnds
		{
			get
			{
				return new DelegateCommand(obj =>
				{
					try
					{
						double indexDiffL = 0.0d;
						double indexDiffR = 0.0d;

						// Starts with no side and gains only the sides whose first index changed.
						var affectedSides = new SideHelper(FittingSide.None);

						var upDownAdjustmentViewModels = new Pair<IPositionAdjustmentViewModel>();
						var sessionNotesProviders = new Pair<ISessionNotesProvider>();

						if (LeftAdjustment != null && LeftAdjustment.IsEnabled && CurrentSide.IsSideIncluded(Side.Left))
						{
							upDownAdjustmentViewModels[Side.Left] = LeftAdjustment;
							sessionNotesProviders[Side.Left] = LeftAdjustment as ISessionNotesProvider;
						}
						if (RightAdjustment != null && RightAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Right))
						{
							upDownAdjustmentViewModels[Side.Right] = RightAdjustment;
							sessionNotesProviders[Side.Right] = RightAdjustment as ISessionNotesProvider;
						}

						var newPositionIndices = new Pair<List<int>>();

						upDownAdjustmentViewModels.ForEachSide((upDownAdjustmentViewModel, side) =>
						{
							var sessionNotesProvider = upDownAdjustmentViewModel as ISessionNotesProvider;
							if (sessionNotesProvider != null)
							{
								newPositionIndices[side] = sessionNotesProvider.GetCurrentPositionIndices();
							}
						});

						if (LeftAdjustment != null && LeftAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Left))
						{
							// FirstOrDefault gives 0 for an empty list; a start of 3 and an end of
							// 5 give indexDiffL 2 and mark Left as affected.
							indexDiffL = newPositionIndices.Left.FirstOrDefault() - _initialPositionIndices.Left.FirstOrDefault();
							if (indexDiffL != 0.0d)
							{
								affectedSides.Add(FittingSide.Left);
							}
						}
						if (RightAdjustment != null && RightAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Right))
						{
							indexDiffR = newPositionIndices.Right.FirstOrDefault() - _initialPositionIndices.Right.FirstOrDefault();
							if (indexDiffR != 0.0d)
							{
								affectedSides.Add(FittingSide.Right);
							}
						}

						// Default description, kept when no side moved or the sides moved in
						// opposite directions.
						var description = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADJ_RoCNoAction);

						bool movedUp = false, movedDown = false;
						// movedUp means some side moved up and movedDown means some side moved
						// down; only a purely upward change uses the one-sided description.
						if (indexDiffR > 0.0d || indexDiffL > 0.0d)
						{
							movedUp = true;
						}
						if (indexDiffR < 0.0d || indexDiffL < 0.0d)
						{
							movedDown = true;
						}

						// With indexDiffL 2 and indexDiffR 0 the description becomes the one-sided
						// text; with 2 and -1 it keeps the default.
						if (movedUp && !movedDown)
						{
							description = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADJ_PosOneSided);
						}

						var actionType = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADJ_FTBandwidth);
						var eventDescription = string.Format(CultureInfo.InvariantCulture, "{0} {1}", actionType, description);

						// The direction is Up when any side moved up and Down otherwise, so a
						// sequence with no movement is reported as Down, while 2 and -1 give Up.
						SessionNotesEventTransactionContextFactory.UpdateBinauralEventTransactionContext(_transactionContext, sessionNotesProviders, _initialLocalizedPositionStrings, _initialNormalizedPositionStrings, _initialPositionIndices, (indexDiffR > 0.0d || indexDiffL > 0.0d) ? UpDownSessionAdjustmentType.Up : UpDownSessionAdjustmentType.Down, affectedSides, eventDescription);
					}
					finally
					{
						// The finally block closes the transaction and clears the context whether
						// or not the update throws, so the next sequence starts fresh.
						_transactionDisposable?.Dispose();
						_transactionDisposable = null;
						_transactionContext = null;
					}
				});
			}
		}

		/// <summary>
		/// Meaningful only between AdjustmentSequenceBegins and AdjustmentSequenceEnds, which
		/// clears it.
		/// </summary>
		IEventTransactionContext _transactionContext;
		private IDisposable _transactionDisposable;
		/// <summary>
		/// Per-side snapshots replaced at each sequence start and not cleared at its end.
		/// </summary>
		private Pair<string> _initialLocalizedPositionStrings;
		private Pair<string> _initialNormalizedPositionStrings;
		private Pair<List<int>> _initialPositionIndices;
		private readonly FittingDataManager _fittingDataManager;
        #endregion
	}
}
