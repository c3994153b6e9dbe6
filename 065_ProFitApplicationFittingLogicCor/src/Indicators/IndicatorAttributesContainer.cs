/*
 * Builds, once at construction, a table from indicator groups to ordered lists of indicator
 * attributes. Each attribute pairs an indicator event with one or two string keys, or with a
 * memory slot index and a flag. The constructor first derives a per-side indicators feature from
 * the supplied instruments. It then uses that pair to pick between the VC and contextual VC
 * layouts and to decide whether optional tinnitus and tuning assistant groups are added. Private
 * helpers build the volume, balance and tinnitus lists, and two properties expose the table and
 * the feature pair.
 */
namespace ProFit.Application.FittingLogicCore.Indicators
{
    using PRINOZO.VirtualFitting.Features.Indicators;

    using ProFit.Framework.Components;

    using ProFitStringEnums;

    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class maps the ProFitstingkeys from FittingLogicCore to sounds used in the Indicators Slide
    /// </summary>
    public class IndicatorAttributesContainer
    {
        /// <summary>
        /// Per-side indicators features derived from the instruments in the constructor. The
        /// constructor and IsAccessoryVolumeControlAvailable both read this field, so it must be
        /// assigned before either of them uses it.
        /// </summary>
        private readonly IReadOnlyPair<IIndicatorsFeature> _indicatorsFeatures;

        /// <summary>
        /// Read-only access to the feature pair the constructor derived. A side whose instrument
        /// was null holds null here, because of the null-conditional in the conversion.
        /// </summary>
        public IReadOnlyPair<IIndicatorsFeature> Features
        {
            get
            {
                return _indicatorsFeatures;
            }
        }

        /// <summary>
        /// Keyed by group, with each value listing that group's attributes in display order. The
        /// property can't be reassigned after construction, but the dictionary itself stays
        /// mutable. Every group key is added once on any constructor path; Dictionary.Add would
        /// throw ArgumentException if a later change registered the same group twice.
        /// </summary>
        public Dictionary<IndicatorGroup, IEnumerable<IndicatorAttributes>> IndicatorMappings { get; }

        /// <summary>
        /// The instrument pair drives which group variants are registered. The fixed groups are
        /// always added, whatever the instruments report.
        /// </summary>
        public IndicatorAttributesContainer(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            // Maps each side to the indicators feature component of its virtual hearing aid. The
            // null-conditional makes a null instrument yield null for that side instead of
            // throwing. This assignment has to come first, because the helper called on the next
            // statements reads _indicatorsFeatures.
            _indicatorsFeatures = supportedInstruments.Convert(fi => fi?.VirtualHearingAid.GetComponent<IIndicatorsFeature>());

            // The dictionary is created before any Add call. Insertion then proceeds group by
            // group in the order below.
            IndicatorMappings = new Dictionary<IndicatorGroup, IEnumerable<IndicatorAttributes>>();

            // True when the accessory volume check fails. It then selects ContextualVC for the
            // volume list and the single-entry AccessoryStreamForContextualVC group. When the
            // check passes, it selects VC and the four-entry AccessoryStream group instead.
            var isNonVCbasedList = !IsAccessoryVolumeControlAvailable();

            // Low Battery
            IndicatorMappings.Add(IndicatorGroup.LowBattery, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.LowBattery, ProFitStringKeys.IND_LOW_BATTERY_ALERT, null)});

            // Power On
            IndicatorMappings.Add(IndicatorGroup.PowerOn, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.PowerOn, ProFitStringKeys.IND_POWER_ON_CONFIRM, null)});

            // Power Off
            IndicatorMappings.Add(IndicatorGroup.PowerOff, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.PowerOff, ProFitStringKeys.IND_POWER_OFF_CONFIRM, null)});

            // Informative memories
            IndicatorMappings.Add(IndicatorGroup.InformativeMemories, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 0, false),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 1, false),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 2, false),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 3, false),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 4, false),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 5, false)});

            // CROS Pairing Mode - Cros Stream Start
            IndicatorMappings.Add(IndicatorGroup.CrosStreamStart, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.CrosStreamStart, ProFitStringKeys.IND_CROS_PAIRING_MODE, null)});

            // CROS Pairing Mode - Cros Stream Stop
            IndicatorMappings.Add(IndicatorGroup.CrosStreamStop, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.CrosStreamStop, ProFitStringKeys.IND_CROS_PAIRING_CONFIRM, null)});

            // TruLink Stream Boost
            IndicatorMappings.Add(IndicatorGroup.TruLinkStreamBoost, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.TruLink, ProFitStringKeys.IND_TRULINK_ALERT, null)});

            // Telephone
            IndicatorMappings.Add(IndicatorGroup.Telephone, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.Telephone, ProFitStringKeys.IND_TELECOIL, null)});

            // Informative memories phone
            IndicatorMappings.Add(IndicatorGroup.InformativeMemoryTelephone, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 0, true),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 1, true),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 2, true),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 3, true),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 4, true),
                IndicatorAttributes.CreateProgramIndicatorAttributes(IndicatorEvent.MemoryChange, 5, true)});

            // VC
            IndicatorMappings.Add(isNonVCbasedList ? IndicatorGroup.ContextualVC : IndicatorGroup.VC, CreatePiccoloVolumeAttributeList());

            // Balance
            IndicatorMappings.Add(IndicatorGroup.CrosBalance, CreatePiccoloBalanceAttributeList());

            //tinnitus
            if (supportedInstruments.Any(fi => fi.TinnitusManager.IsTinnitusSupported == true))
            {
                // Added when at least one instrument reports tinnitus support. Because of the
                // explicit comparison with true, any value other than true counts as unsupported,
                // and the group is then simply absent from the table.
                IndicatorMappings.Add(IndicatorGroup.Tinnitus, CreatePiccoloTinnitusAttributeList());
            }

            // Accessory Source
            if (isNonVCbasedList)
            {
                // Contextual layout. Only the stream start event is listed here, because the
                // accessory volume events were not confirmed by the features.
                IndicatorMappings.Add(IndicatorGroup.AccessoryStreamForContextualVC, new List<IndicatorAttributes>()
                {
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.AccessoryStreamStartStream, ProFitStringKeys.IND_SOURCE_ACCESSORY, null)
                });

            }
            else
            {
                // VC layout. The three accessory volume events come after stream start, and they
                // reuse the same VC string keys as the device volume list.
                IndicatorMappings.Add(IndicatorGroup.AccessoryStream, new List<IndicatorAttributes>()
                {
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.AccessoryStreamStartStream, ProFitStringKeys.IND_SOURCE_ACCESSORY, null),
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.AccessoryStreamVolumeMax, ProFitStringKeys.IND_VC_VOLUME_MAX, null),
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.AccessoryStreamVolumeSteps, ProFitStringKeys.IND_VC_VOLUME_CHANGE_UP, null),
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.AccessoryStreamVolumeMin, ProFitStringKeys.IND_VC_VOLUME_MIN, null)
                });
            }

            // Standby
            IndicatorMappings.Add(IndicatorGroup.Standby, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.Mute, ProFitStringKeys.IND_STANDBY, null)});

            // Selfcheck pass
            IndicatorMappings.Add(IndicatorGroup.SelfCheckPass, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.SelfCheckPass, ProFitStringKeys.IND_SELFCHECK_PASS, null)});

            // Selfcheck fail
            IndicatorMappings.Add(IndicatorGroup.SelfCheckFail, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.SelfCheckFail, ProFitStringKeys.IND_SELFCHECK_FAIL, null)});

            // Appointment reminder
            IndicatorMappings.Add(IndicatorGroup.Reminder, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.AppointmentReminder, ProFitStringKeys.IND_REMINDER, null)});

            //T2 Wake
            IndicatorMappings.Add(IndicatorGroup.T2Wake, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.T2Wake, ProFitStringKeys.IND_WAKE_BTE, null)});

            // Special Feature
            IndicatorMappings.Add(IndicatorGroup.SpecialFeature, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.FavoriteButton, ProFitStringKeys.IND_FAVORITE, null)});

            //PhoneAlert
            IndicatorMappings.Add(IndicatorGroup.PhoneAlertIndicator, new List<IndicatorAttributes>()
            {
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.CellPhone, ProFitStringKeys.IND_PHONE_ALERT, null)
            });

            //NoiseControl
            IndicatorMappings.Add(IndicatorGroup.NoiseControl, new List<IndicatorAttributes>()
            {
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.ComfortBoost, ProFitStringKeys.IND_NOISE_COMFORT_BOOST, null)
            });

            //Manual Fall Management
            IndicatorMappings.Add(IndicatorGroup.ManualFallManagment, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.EmergencyManagementAlertSent, ProFitStringKeys.FE_FALL_MANAGEMENT_ALERT_SENT, ProFitStringKeys.FE_FALL_MANAGEMENT_ACTIVATED),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.EmergencyManagementAlertReceived, ProFitStringKeys.FE_FALL_MANAGEMENT_ALERT_RECEIVED, ProFitStringKeys.FE_FALL_MANAGEMENT_EMA_OFF),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.EmergencyManagementAlertCanceled, ProFitStringKeys.FE_FALL_MANAGEMENT_ALERT_CANCELED, ProFitStringKeys.FE_FALL_MANAGEMENT_EMA_DISARMED),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.EmergencyManagementCommunicationFailure, ProFitStringKeys.FE_FALL_MANAGEMENT_FAIL, null)
            });

            // Personal assistant
            IndicatorMappings.Add(IndicatorGroup.PersonalAssistant, new List<IndicatorAttributes>(){
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.PersonalAssistantReadyToAssist, ProFitStringKeys.FE_PERSONAL_ASSISTANT_READY, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.PersonalAssistantCommunicationFailure, ProFitStringKeys.FE_PERSONAL_ASSISTANT_FAILED, null)
                });

            // TA-based personal assistant
            if (_indicatorsFeatures.Any(f => f.Indicators.ContainsKey(IndicatorEvent.TuningAssistantActivateODAT)))
            {
                // Registered only when some side's indicator table contains the tuning assistant
                // activation event. Its second entry repeats the personal assistant communication
                // failure event and key. That event therefore appears in both this group and
                // PersonalAssistant when both are present.
                IndicatorMappings.Add(IndicatorGroup.TuningAssistant, new List<IndicatorAttributes>(){
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.TuningAssistantActivateODAT, ProFitStringKeys.FE_TUNING_ASSISTANT_ACTIVATED, null),
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.PersonalAssistantCommunicationFailure, ProFitStringKeys.FE_PERSONAL_ASSISTANT_FAILED, null)
                    });
            }

            //offline mode
            IndicatorMappings.Add(IndicatorGroup.OfflineMode, new List<IndicatorAttributes>(){
                    IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.OfflineMode, ProFitStringKeys.FE_OFFLINE_MODE_WARNING, null)
                    });
        }

        /// <summary>
        /// Produces a new list on every call, so no group shares a list instance with another. The
        /// entries run max, assign, increase, min.
        /// </summary>
        private List<IndicatorAttributes> CreatePiccoloVolumeAttributeList()
        {
            // The assign entry is created separately from the others so that a hint can be
            // attached to it before it goes into the list.
            var volumeAssign = IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.VCProgrammed, ProFitStringKeys.IND_VC_VOLUME_ASSIGN, null);
            // The hint text is translated once, here, when the container is built. It is stored on
            // this attribute alone; the other volume entries keep no hint.
            volumeAssign.Hint = UITranslator.GetString(ProFitStringKeys.TXT_INDICATORSLIDE_VCAssignHint);

            // The assign entry sits second, between max and increase, matching the max, home,
            // increase, min order used by the balance and tinnitus lists.
            return new List<IndicatorAttributes>()
            {
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.VCMax, ProFitStringKeys.IND_VC_VOLUME_MAX, null),
                volumeAssign,
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.VCIncrease, ProFitStringKeys.IND_VC_VOLUME_CHANGE_UP, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.VCMin, ProFitStringKeys.IND_VC_VOLUME_MIN, null)
            };
        }

        /// <summary>
        /// Balance lists CROS left for the max event and CROS right for the min event. The home and
        /// increase events reuse the VC assign and volume-up keys.
        /// </summary>
        private List<IndicatorAttributes> CreatePiccoloBalanceAttributeList()
        {
            // This method is called once per constructor run, and a fresh list is returned each
            // time.
            return new List<IndicatorAttributes>()
            {
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.BalanceMax, ProFitStringKeys.IND_MANUAL_BALANCE_CROS_L, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.BalanceHome, ProFitStringKeys.IND_VC_VOLUME_ASSIGN, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.BalanceIncrease, ProFitStringKeys.IND_VC_VOLUME_CHANGE_UP, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.BalanceMin, ProFitStringKeys.IND_MANUAL_BALANCE_CROS_R, null)
            };
        }

        /// <summary>
        /// Tinnitus reuses all four VC volume keys in the same max, home, increase, min order. It
        /// is only called when the tinnitus check in the constructor passes.
        /// </summary>
        private List<IndicatorAttributes> CreatePiccoloTinnitusAttributeList()
        {
            // A new list is returned for the single Tinnitus group entry. There is a trailing
            // comma after the last element, which C# collection initializers accept.
            return new List<IndicatorAttributes>()
            {
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.TinnitusMax, ProFitStringKeys.IND_VC_VOLUME_MAX, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.TinnitusHome, ProFitStringKeys.IND_VC_VOLUME_ASSIGN, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.TinnitusIncrease, ProFitStringKeys.IND_VC_VOLUME_CHANGE_UP, null),
                IndicatorAttributes.CreateNonProgramIndicatorAttributes(IndicatorEvent.TinnitusMin, ProFitStringKeys.IND_VC_VOLUME_MIN, null),
            };
        }

        /// <summary>
        /// Decides the VC versus contextual VC layout from the per-side features computed in the
        /// constructor. Therefore it may run only after _indicatorsFeatures is set.
        /// </summary>
        private bool IsAccessoryVolumeControlAvailable()
        {
            // For each side, the predicate passes when that side's feature is null or its
            // indicator table contains any one of the three accessory stream volume events. For
            // example, a side with only AccessoryStreamVolumeSteps passes, and so does a side with
            // no feature. A side with a feature that lacks all three events fails. The pair's Both
            // call combines the two per-side results into the returned value.
            return _indicatorsFeatures.Both((x, side) => x == null
                || x.Indicators.ContainsKey(IndicatorEvent.AccessoryStreamVolumeMax)
                || x.Indicators.ContainsKey(IndicatorEvent.AccessoryStreamVolumeMin)
                || x.Indicators.ContainsKey(IndicatorEvent.AccessoryStreamVolumeSteps));
        }
    }
}
