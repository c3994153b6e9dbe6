/*
 * Wraps one preset's environment adjustment so that the positions a user can pick are filtered and
 * relabelled from the instrument's current state, and supplies child adjustments for some chosen
 * environments. The constructor subscribes to several sources: the preset-linked flags of the
 * visible presets, this adjustment's own position, changes to proxy position items, feature preset
 * 1's ear-to-ear phone streaming mode, and optionally the touch-tone remote control setting. Each
 * of these handlers calls RefreshAdjustment. RefreshAdjustment reads the enabled positions from
 * the real adjustment and filters them by the PresetAdjustmentFilter. It then stores them as the
 * proxy's valid environments, sets their label keys and raises PositionListChanged. Dispose
 * detaches the same handlers and disposes the cached phone-offset proxy.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using FittingSide = ProFit.Framework.Components.FittingSide;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// Positions shown to callers come from the proxy, which only exposes what RefreshAdjustment
    /// last stored as valid environments.
    /// </summary>
    public class PresetEnvironmentAdjustment : PresetEnvironmentFittingAdjustmentProxyBase, IChildFittingAdjustmentProvider, IFittingAdjustment<EnvironmentName>, IStringKeyOverride
    {
        /// <summary>
        /// Picks the branch in RefreshAdjustment; any filter value other than Standard or
        /// PhoneOffsetsOnly leaves the enabled positions unfiltered.
        /// </summary>
        private readonly PresetAdjustmentFilter _filter;
        /// <summary>
        /// Set once the touch-tone subscription step has run, so that Dispose only tries to
        /// unsubscribe when a subscription may exist.
        /// </summary>
        private bool _isBoundToEnvironementChangingAdjustments;

        /// <summary>
        /// When true and the switch type is Electret or Slider, the constructor also listens to the
        /// touch-tone remote control setting.
        /// </summary>
        private readonly bool _isItemEnabledMappedToTaperEnabled;
        /// <summary>
        /// Read once in the constructor and then used by the Standard filter; it is false when
        /// there is no virtual hearing aid.
        /// </summary>
        private readonly bool _isBluetoothToMobileCapable;

        /// <summary>
        /// Created on the first PhoneOffset child request, reused on later requests and disposed in
        /// Dispose.
        /// </summary>
        private FittingAdjustmentProxy<EnvironmentName> _phoneOffsetAdjustmentProxy;

        /// <summary>
        /// Runs the first refresh after construction; without it ValidEnvironments stays an empty
        /// list and the proxy exposes no positions at all.
        /// </summary>
        public static PresetEnvironmentAdjustment Create(IFittingInstrument fittingInstrument,
                                                         IAdjustment<EnvironmentName> adj,
                                                         int presetIndex,
                                                         PresetAdjustmentFilter filter,
                                                         bool isItemEnabledMappedToTaperEnabled)
        {
            var adjustment = new PresetEnvironmentAdjustment(fittingInstrument, adj, presetIndex, filter, isItemEnabledMappedToTaperEnabled);
            adjustment.RefreshAdjustment();
            return adjustment;
        }

        /// <summary>
        /// The base constructor has already initialised PositionMapProxy from adj.PositionMap by
        /// the time BindFromInstrument hooks its AnyPositionItemChanged event.
        /// </summary>
        protected PresetEnvironmentAdjustment(IFittingInstrument fittingInstrument, IAdjustment<EnvironmentName> adj, int presetIndex, PresetAdjustmentFilter filter, bool isItemEnabledMappedToTaperEnabled)
            : base(adj, fittingInstrument)
        {
            _filter = filter;
            _isItemEnabledMappedToTaperEnabled = isItemEnabledMappedToTaperEnabled;
            Side = fittingInstrument.Side;
            PresetIndex = presetIndex;
            // The null-conditional chain turns a missing hearing aid into false instead of
            // throwing.
            _isBluetoothToMobileCapable = FI.VirtualHearingAid?.IsBluetoothToMobileDevice() ?? false;

            BindFromInstrument();
            BindAudiologyFeatureAdjustments();

            // The touch-tone setting is watched only for instruments that have an Electret or
            // Slider switch, and only when item enablement maps to tapering.
            if(_isItemEnabledMappedToTaperEnabled && SupportsAdjustmentsThatCanAffectMemoryEnvironment(FI.VirtualHearingAid))
            {
                BindToAdjustmentWhosePositionChangeAffectsMemoryEnvironment();
            }
        }


        protected internal Side Side { get; }
        protected internal int PresetIndex { get; }

        private void BindFromInstrument()
        {
            // Subscribes to the linked flag of every visible preset, not only this one, so
            // toggling the linking of any of them refreshes this list.
            foreach (var presetIndex in FI.VirtualHearingAid.GetVisiblePresetIndicesForInstrument())
            {
                var adj = FI.VirtualHearingAid.GetIsPresetLinkedAdjustment(presetIndex);
                adj.PositionChanged += PresetLinkedAdjustment_PositionChanged;
            }

            // Own position changes refresh the list because the Standard filter keeps the
            // currently selected offset environment and drops the others.
            PositionChanged += PresetEnvironmentAdjustment_PositionChanged;
            PositionMapProxy.AnyPositionItemChanged += PositionMapProxy_AnyPositionItemChanged;
        }

        private void UnbindFromInstrument()
        {
            foreach (var presetIndex in FI.VirtualHearingAid.GetVisiblePresetIndicesForInstrument())
            {
                var adj = FI.VirtualHearingAid.GetIsPresetLinkedAdjustment(presetIndex);
                adj.PositionChanged -= PresetLinkedAdjustment_PositionChanged;
            }

            PositionChanged -= PresetEnvironmentAdjustment_PositionChanged;
            PositionMapProxy.AnyPositionItemChanged -= PositionMapProxy_AnyPositionItemChanged;
        }

        private void BindAudiologyFeatureAdjustments()
        {
            // Only presets other than the start preset listen, and only on instruments that
            // support ear-to-ear phone streaming; feature preset 1 is used whatever PresetIndex
            // is.
            if (PresetIndex != 0 && FI.VirtualHearingAid.SupportsEar2EarPhoneStreaming())
            {
                var audioInputFeature = FI.VirtualHearingAid?.GetComponent<IAudioInputFeature>();
                var audioFeatureT = audioInputFeature?.FeaturePresets[1];
                if (audioFeatureT != null)
                {
                    audioFeatureT.Ear2EarPhoneStreamingMode.PositionChanged += Ear2EarPhoneStreamingMode_PositionChanged;
                }
            }
        }
        /// <summary>
        /// Repeats the checks made in BindAudiologyFeatureAdjustments so that it removes the
        /// handler that method added.
        /// </summary>
        private void UnbindAudiologyFeatureAdjustments()
        {
            if (PresetIndex != 0 && FI.VirtualHearingAid.SupportsEar2EarPhoneStreaming())
            {
                var audioInputFeature = FI.VirtualHearingAid?.GetComponent<IAudioInputFeature>();
                var audioFeatureT = audioInputFeature?.FeaturePresets[1];
                if (audioFeatureT != null)
                {
                    audioFeatureT.Ear2EarPhoneStreamingMode.PositionChanged -= Ear2EarPhoneStreamingMode_PositionChanged;
                }
            }
        }

        private static bool SupportsAdjustmentsThatCanAffectMemoryEnvironment(IVirtualHearingAid vha)
        {
            // Returns true only for the Electret or Slider switch types; a null hearing aid gives
            // null on both sides of the comparison and so yields false.
            return (vha?.HearingAidConfiguration.CircuitConfiguration.SwitchType == SwitchType.Electret) ||
                    (vha?.HearingAidConfiguration.CircuitConfiguration.SwitchType == SwitchType.Slider);
        }

        private void BindToAdjustmentWhosePositionChangeAffectsMemoryEnvironment()
        {
            var userControls = FI.VirtualHearingAid.GetComponent<IUserControlsFeature>();

            if (userControls != null)
            {
                userControls.IsTouchToneRemoteControlEnabled.PositionChanged += PresetEnvironmentAffectingAdjustment_PositionChangeAttempted;
            }

            // The flag is set even when no user-controls feature exists; the unbind step then
            // looks the feature up again and skips it if it is absent.
            _isBoundToEnvironementChangingAdjustments = true;
        }

        private void UnBindFromAdjustmentWhosePositionChangeAffectsMemoryEnvironment()
        {
            if (!_isBoundToEnvironementChangingAdjustments)
            {
                return;
            }

            var userControls = FI.VirtualHearingAid.GetComponent<IUserControlsFeature>();

            if (userControls != null)
            {
                userControls.IsTouchToneRemoteControlEnabled.PositionChanged -= PresetEnvironmentAffectingAdjustment_PositionChangeAttempted;
            }

            _isBoundToEnvironementChangingAdjustments = false;
        }

        private void PresetEnvironmentAdjustment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            RefreshAdjustment();
        }

        private void PresetEnvironmentAffectingAdjustment_PositionChangeAttempted(object sender, PositionChangedEventArgs<bool> e)
        {
            RefreshAdjustment();
        }

        private void Ear2EarPhoneStreamingMode_PositionChanged(object sender, PositionChangedEventArgs<PhoneStreamingMode> e)
        {
            RefreshAdjustment();
        }

        private void PositionMapProxy_AnyPositionItemChanged(object sender, EventArgs e)
        {
            RefreshAdjustment();
        }

        /// <summary>
        /// Virtual, and called both from Create and from every subscribed handler, so each source
        /// change rebuilds the valid list and labels from scratch.
        /// </summary>
        protected virtual void RefreshAdjustment()
        {
            //Create the unfiltered list of available positions.
            var availablePositions = RealAdjustment.GetEnabledPositions();

            //Based on the filter provided, taper out the adjustments
            switch (_filter)
            {
                case PresetAdjustmentFilter.Standard:
                    {
                        // These hold the current selection only when it is a phone-offset or
                        // receive-stream environment; otherwise both stay null.
                        EnvironmentName currentOrDefaultTelephoneOffset = null, currentOrDefaultReceiveStreamOffset = null;

                        // If the current position is not among the enabled ones, current is null,
                        // and the switch on a null EnvironmentType matches neither case.
                        var current = availablePositions.FirstOrDefault(o => o == RealAdjustment.Position);

                        switch (current?.EnvironmentType)
                        {
                            case EnvironmentType.PhoneOffset:
                                currentOrDefaultTelephoneOffset = current;
                                break;
                            case EnvironmentType.ReceiveStream:
                                currentOrDefaultReceiveStreamOffset = current;
                                break;
                        }

                        // Example: the enabled positions are phone offset A (current), phone
                        // offset B, receive stream R, Streaming and one automatic environment,
                        // with PresetIndex 0 and no Bluetooth support; only A survives, since B
                        // and R are non-current offsets, Streaming needs Bluetooth and automatic
                        // environments are dropped for preset 0.
                        availablePositions = availablePositions.Where(environment =>
                                {
                                    //Ensure telephone and stream offsets report default values when not connected
                                    if (environment == currentOrDefaultTelephoneOffset || environment == currentOrDefaultReceiveStreamOffset)
                                    {
                                        return true;
                                    }

                                    // Offset environments that are not currently selected are
                                    // removed, so at most the selected offset environment remains.
                                    if (environment.EnvironmentType == EnvironmentType.ReceiveStream || environment.EnvironmentType == EnvironmentType.PhoneOffset)
                                    {
                                        return false;
                                    }

                                    //Streaming is omitted for devices that do not support A2DP
                                    if (!_isBluetoothToMobileCapable && environment == EnvironmentName.Streaming)
                                    {
                                        return false;
                                    }

                                    //Filter out the "Automatic" adjustments (along with Disabled, Telecoil and TelecoilLoop) for the start preset.
                                    if (PresetIndex == 0 && (environment.IsAutomaticEnvironment || environment.IsAnyOf(
                                            EnvironmentName.Disabled,
                                            EnvironmentName.Telecoil,
                                            EnvironmentName.TelecoilLoop)))
                                    {
                                        return false;
                                    }

                                    return true;
                                });
                        break;
                    }
                case PresetAdjustmentFilter.PhoneOffsetsOnly:
                    {
                        // Keeps every phone-offset environment, selected or not, and drops all
                        // other types.
                        availablePositions = availablePositions.Where(o => o.EnvironmentType == EnvironmentType.PhoneOffset);
                        break;
                    }
            }

            //Alter the enabled position items in the proxy.
            PositionMapProxy.ValidEnvironments = availablePositions.ToList();
            // availablePositions is still a deferred query here, so the filter is evaluated again
            // for this loop. The indexer result is cast to PositionItemProxy, the item type of the
            // proxy. Labels depend on PresetIndex.
            foreach (var position in availablePositions)
            {
                ((PositionItemProxy)PositionMapProxy[position]).LabelStringKey = position.GetLocalizedName(FI.VirtualHearingAid, PresetIndex);
            }
            // Raised only after ValidEnvironments and the labels are updated, so listeners read
            // the new list.
            OnPositionListChanged();
        }

        /// <summary>
        /// positionIndex counts within PositionMap.OrderedPositions, not within the real
        /// adjustment's enabled positions.
        /// </summary>
        public EnvironmentName GetEnvironment(int positionIndex)
        {
            return PositionMap.OrderedPositions[positionIndex];
        }

        public EnvironmentType GetEnvironmentType(int positionIndex)
        {
            var env = GetEnvironment(positionIndex);
            return env.EnvironmentType;
        }

        private void PresetLinkedAdjustment_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            RefreshAdjustment();
        }

        /// <summary>
        /// Returns null when the instrument lacks ear-to-ear communication, or when this preset is
        /// linked without one-way linking. It also returns null when the chosen environment's type
        /// has no child, or when its case breaks out of the switch.
        /// </summary>
        public IAdjustment<EnvironmentName> CreateChildAdjustment(EnvironmentName choice, FittingSide currentSide, bool otherSideSupportsAdjustment)
        {
            //If this instrument doesn't support binaural comm, exit.
            if (!FI.VirtualHearingAid.SupportsE2ECommunication())
            {
                return null;
            }

            //If this preset is linked and one-way preset linking isn't active, exit.
            if (!FI.VirtualHearingAid.IsOneWayPresetLinkingActive() && FI.VirtualHearingAid.GetLinkedPresetIndexes().Contains(PresetIndex))
            {
                return null;
            }

            //Determine which type of adjustment needs to be added as the child to the current.
            switch (choice.EnvironmentType)
            {
                // Mic environments get a CROS support child bound to this preset's CROS/BiCROS
                // mode, unless the device is mono-aural or the choice is Mute, TelecoilLoop or
                // Streaming.
                case EnvironmentType.Mic:
                    {
                        //Disable if mono
                        if (FI.CrosDeviceType == CrosDeviceType.MonoAural)
                        {
                            break;
                        }

                        //The modes that support packet sends need to be excluded.
                        if (Equals(choice, EnvironmentName.Mute) ||
                            Equals(choice, EnvironmentName.TelecoilLoop) ||
                            Equals(choice, EnvironmentName.Streaming)
                        )
                        {
                            break;
                        }

                        //Get the adjustment we need to wire to
                        var crosAdj = FI.VirtualHearingAid
                                            .GetComponent<ICrosFeature>()
                                            .FeaturePresets[PresetIndex]
                                            .CrosBiCrosMode;

                        return new CrosSupportAdjustment(this, choice, crosAdj);
                    }

                case EnvironmentType.Phone:
                    {
                        //Only works on a left side device and on buds that don't support the CROS package
                        if (currentSide != FittingSide.Left || FI.CrosDeviceType != CrosDeviceType.MonoAural)
                        {
                            break;
                        }

                        // Uses the same condition as BindAudiologyFeatureAdjustments: a non-start
                        // preset on an instrument with ear-to-ear phone streaming.
                        var supportsPreset1PhoneStreamingWiring = PresetIndex != 0 && FI.VirtualHearingAid.SupportsEar2EarPhoneStreaming();
                        return new PhoneSupportAdjustment(FI, this, choice, otherSideSupportsAdjustment, supportsPreset1PhoneStreamingWiring);
                    }

                case EnvironmentType.PhoneOffset:
                    {
                        if (_phoneOffsetAdjustmentProxy == null)
                        {
                            // The proxy is built from the first choice passed; later calls return
                            // that same instance whatever choice they pass.
                            _phoneOffsetAdjustmentProxy = new PhoneOffsetAdjustmentProxy(FI.FeatureProxyPresets[PresetIndex].NGPhoneOffsetAdjustment_PhoneOffsetsOnly, choice, FI.Side.ToFittingSide());
                        }
                        return _phoneOffsetAdjustmentProxy;
                    }
            }

            // Reached for the break cases and for environment types that have no child adjustment.
            return null;
        }

        public event EventHandler<AdjustmentPositionChangeFailedEventArgs> AdjustmentPositionChangeFailed;

        public event EventHandler PositionListChanged;

        private void OnPositionListChanged()
        {
            PositionListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Searches only the filtered, ordered positions; returns null when no phone offset
        /// survived the filter.
        /// </summary>
        internal EnvironmentName GetPhoneOffsetId()
        {
            return PositionMap.OrderedPositions.FirstOrDefault(env => env.EnvironmentType == EnvironmentType.PhoneOffset);
        }
        internal EnvironmentName GetStreamingOffsetId()
        {
            return PositionMap.OrderedPositions.FirstOrDefault(env => env.EnvironmentType == EnvironmentType.ReceiveStream);
        }
        /// <summary>
        /// Falls back to the receive-stream index when there is no phone offset, and returns -1
        /// when neither exists; for example, ordered [E1, Offset, E2] gives 1.
        /// </summary>
        internal int GetPhoneOffsetPosition()
        {
            var selectedPhoneOffetId = GetPhoneOffsetId();
            var index = PositionMap.OrderedPositions.ToList().IndexOf(selectedPhoneOffetId);

            if(index == -1)
            {
                selectedPhoneOffetId = GetStreamingOffsetId();
                index = PositionMap.OrderedPositions.ToList().IndexOf(selectedPhoneOffetId);
            }

            return index;
        }
        /// <summary>
        /// Returns -1 when the filtered list has no receive-stream environment.
        /// </summary>
        internal int GetReceiverOffsetPosition()
        {
            var selectedReceiverOffetId = GetStreamingOffsetId();
            return PositionMap.OrderedPositions.ToList().IndexOf(selectedReceiverOffetId);
        }

        /// <summary>
        /// Reports that position labels are supplied, matching the LabelStringKey values that
        /// RefreshAdjustment assigns to each valid position.
        /// </summary>
        public bool PositionStringAlreadyProvided => true;

        /// <summary>
        /// Handlers are detached first so that no refresh runs while the phone-offset proxy and the
        /// base are being disposed.
        /// </summary>
        public override void Dispose()
        {
            UnbindFromInstrument();
            UnbindAudiologyFeatureAdjustments();
            UnBindFromAdjustmentWhosePositionChangeAffectsMemoryEnvironment();

            _phoneOffsetAdjustmentProxy?.Dispose();
            base.Dispose();
        }
    }
}
