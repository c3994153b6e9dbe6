/*
 * Models one music adjustment bar for a single preset of the instrument's music feature, for
 * either loud or soft sounds. A bar covers either a group of channels (quick fit) or one channel
 * (fine tuning). It reports the frequency span to draw, plus a level: the preset's average gain
 * minus its gain target, clamped to the range -10 to 10. Changes to the preset's music model go
 * through a transaction hook whose callback announces a new Level. Dispose undoes the event
 * subscription and releases the hook that each constructor sets up.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
    public class MusicBarViewModel : PropertyChangedViewModel, IDisposable
    {
        /// <summary>
        /// Clamp bounds used by EnforceMinMaxRules, so every Level result lies between -10 and 10.
        /// </summary>
        private readonly static double _floor = -10;
        private readonly static double _ceiling = 10;
        /// <summary>
        /// Set only by the constructors: QuickFit by the list overload and FineTuning by the
        /// single-index overload. The frequency properties use it to choose which channel field to
        /// read.
        /// </summary>
        private MusicBarType _musicBarType;
        private IFittingInstrument _fittingInstrument;
        private IMusicFeaturePreset _musicFeaturePreset;
        /// <summary>
        /// Quick-fit state, set only by the list constructor and null for fine-tuning bars; Level
        /// tests _indexesQuickFit for null to pick its branch.
        /// </summary>
        private List<IProductChannel> _channelsQuickFit;
        private List<int> _indexesQuickFit;
        private EventTransactionHook _modelChangeTransactionHook;
        /// <summary>
        /// Set only by the single-index constructor and left null for quick-fit bars.
        /// </summary>
        private readonly IProductChannel _fineTuningProductChannel;

        /// <summary>
        /// Chooses between the loud-music and soft-music gain pairs in Level.
        /// </summary>
        private bool _isLoud;

        /// <summary>
        /// For a quick-fit group this is the lowest LowFrequency of its channels; an empty channel
        /// list makes LINQ Min throw.
        /// </summary>
        public double LowFrequency
        {
            get
            {
                if (_musicBarType == MusicBarType.QuickFit)
                {
                    return _channelsQuickFit.Select(channel => channel.LowFrequency).Min();
                }
                else
                {
                    return _fineTuningProductChannel.LowFrequency;
                }
            }
        }

        /// <summary>
        /// The quick-fit span runs from the lowest low edge to the highest high edge, e.g. channels
        /// 250–500 and 500–1000 give 1000 - 250 = 750.
        /// </summary>
        public double FrequencyRange
        {
            get
            {
                if (_musicBarType == MusicBarType.QuickFit)
                {
                    return _channelsQuickFit.Select(channel => channel.HighFrequency).Max() - _channelsQuickFit.Select(channel => channel.LowFrequency).Min();
                }
                else
                {
                    return _fineTuningProductChannel.HighFrequency - _fineTuningProductChannel.LowFrequency;
                }
            }
        }

        /// <summary>
        /// Each channel's gain-minus-target is clamped before averaging. For example, soft
        /// differences of 12 and 4 clamp to 10 and 4 and average to 7.
        /// </summary>
        public double Level
        {
            get
            {
                if (_indexesQuickFit != null)
                {
                    // Calculate an average across the channels being 
                    // represented for this multiple bar.

                    double adjustment = 0;
                    double count = 0;

                    foreach (IProductChannel channel in _channelsQuickFit)
                    {
                        int channelIndex = channel.Index;

                        count++;

                        if (_isLoud)
                        {
                            adjustment += EnforceMinMaxRules(_musicFeaturePreset.AverageGainForLoudMusic(channelIndex) - _musicFeaturePreset.GainTargetForLoudMusic(channelIndex));
                        }
                        else
                        {
                            adjustment += EnforceMinMaxRules(_musicFeaturePreset.AverageGainForSoftMusic(channelIndex) - _musicFeaturePreset.GainTargetForSoftMusic(channelIndex));
                        }
                    }

                    // Count is zero only for an empty channel list; returning 0 here avoids the
                    // NaN that 0/0 would give.
                    if (count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return adjustment / count;
                    }
                }
                else
                {
                    // A fine-tuning bar uses the same clamped difference, but for its single
                    // channel.
                    if (_isLoud)
                    {
                        return EnforceMinMaxRules(_musicFeaturePreset.AverageGainForLoudMusic(_fineTuningProductChannel.Index) - _musicFeaturePreset.GainTargetForLoudMusic(_fineTuningProductChannel.Index));
                    }
                    else
                    {
                        return EnforceMinMaxRules(_musicFeaturePreset.AverageGainForSoftMusic(_fineTuningProductChannel.Index) - _musicFeaturePreset.GainTargetForSoftMusic(_fineTuningProductChannel.Index));
                    }

                }
            }
        }

        private bool _selected;
        /// <summary>
        /// Written by MusicBarsViewModel from the mediator's selection flags; SetProperty handles
        /// the change notification.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                SetProperty(ref _selected, value);
            }
        }

        private bool _hovered;
        /// <summary>
        /// Written by MusicBarsViewModel from the mediator's hover flags.
        /// </summary>
        public bool Hovered
        {
            get
            {
                return _hovered;
            }
            set
            {
                SetProperty(ref _hovered, value);
            }
        }

        /// <summary>
        /// Clamps to the static bounds: -12 becomes -10, 15 becomes 10, and 3.5 is returned
        /// unchanged.
        /// </summary>
        private static double EnforceMinMaxRules(double value)
        {
            if (value < _floor)
            {
                return _floor;
            }
            if (value > _ceiling)
            {
                return _ceiling;
            }
            return value;
        }

        /// <summary>
        /// Quick-fit constructor. presetIndex selects the entry in FeaturePresets, and the channel
        /// indexes are resolved to product channels at once. The subscription and hook created here
        /// must be released through Dispose.
        /// </summary>
        public MusicBarViewModel(IFittingInstrument fittingInstrument, int presetIndex, List<int> channelIndexes, bool isLoud)
        {
            _fittingInstrument = fittingInstrument;
            _musicFeaturePreset = _fittingInstrument.VirtualHearingAid.GetComponent<IMusicFeature>().FeaturePresets[presetIndex];
            _musicFeaturePreset.MusicModelChanged += MecoFeaturePreset_MusicModelChanged;
            _musicBarType = MusicBarType.QuickFit;
            _indexesQuickFit = channelIndexes;
            _channelsQuickFit = GetProductChannels(_indexesQuickFit);
            _isLoud = isLoud;
            _modelChangeTransactionHook = _fittingInstrument.CreateTransactionHook(OnMusicModelChanged);
        }

        /// <summary>
        /// Does not raise Level directly; it asks the transaction hook, which was created with
        /// OnMusicModelChanged as its callback, to fire.
        /// </summary>
        private void MecoFeaturePreset_MusicModelChanged(object sender, PRINOZO.Common.EAModel.ModelChangedEventArgs e)
        {
            _modelChangeTransactionHook.FireOnce();
        }

        /// <summary>
        /// Only Level is announced here; the frequency properties are not re-announced.
        /// </summary>
        private void OnMusicModelChanged()
        {
            OnPropertyChanged("Level");
        }

        /// <summary>
        /// Fine-tuning constructor; productChannelIndex is a position in MecoProductChannels, not a
        /// channel's Index value.
        /// </summary>
        public MusicBarViewModel(IFittingInstrument fittingInstrument, int presetIndex, int productChannelIndex, bool isLoud)
        {
            _fittingInstrument = fittingInstrument;
            _musicFeaturePreset = _fittingInstrument.VirtualHearingAid.GetComponent<IMusicFeature>().FeaturePresets[presetIndex];
            _musicFeaturePreset.MusicModelChanged += MecoFeaturePreset_MusicModelChanged;
            _musicBarType = MusicBarType.FineTuning;
            _fineTuningProductChannel = _fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels[productChannelIndex];
            _isLoud = isLoud;
            _modelChangeTransactionHook = _fittingInstrument.CreateTransactionHook(OnMusicModelChanged);
        }

        /// <summary>
        /// Each index is used as a position in MecoProductChannels and the input order is kept; an
        /// out-of-range index fails at that lookup.
        /// </summary>
        private List<IProductChannel> GetProductChannels(List<int> indexes)
        {
            return indexes.Select(i => _fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels[i]).ToList();
        }

        /// <summary>
        /// Reverses what the constructors set up; until it runs, the preset's event keeps a
        /// reference to this bar.
        /// </summary>
        public void Dispose()
        {
            _musicFeaturePreset.MusicModelChanged -= MecoFeaturePreset_MusicModelChanged;
            _modelChangeTransactionHook.Dispose();
        }
    }
}
