/*
 * Exercises the user-controls and indicators features in two ways. One test builds real features
 * from in-memory position-map data: it runs discovery, resolves their dependencies, deserializes
 * starting values, and then checks what a gesture change serializes. The other tests call rules,
 * extension members and adjustments directly. Where a collaborator is needed, the tests supply
 * interface objects built on DispatchProxy (BoolAdjustment, Choice<T>) or through Answers.Create,
 * and they reach private fields and handlers by reflection. Each test builds its own data, so no
 * state carries over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.EmergencyManagement.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Environments;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Tests.Features;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.UserControlsAndIndicators
{
    public class UserControlsAndIndicatorsTests
    {
        /// <summary>
        /// Returns a new dictionary on every call, so a test can change its copy without affecting
        /// another test. The gesture map offers Disabled, Volume and Mute, while the "#NoE2E" map
        /// under TapHearingAid lists only Disabled and Volume.
        /// </summary>
        private static Dictionary<string, FeatureData> UserControlsData() => new Dictionary<string, FeatureData>
        {
            ["User Controls"] = new FeatureData
            {
                AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                {
                    ["GestureTap"] = new AdjustmentData
                    {
                        PositionMapData = FeatureWiring.PositionMapDataFor("TapFunction", "int", ("Disabled", "0"), ("Volume", "1"), ("Mute", "2")),
                    },
                    ["PrivateTapParameterHolder"] = new AdjustmentData
                    {
                        PositionMapData = FeatureWiring.PositionMapDataFor("TapOnboard", "int", ("0", "0")),
                    },
                    ["TapHearingAid"] = new AdjustmentData
                    {
                        PositionMapData = FeatureWiring.PositionMapDataFor("#NoE2E", "int", ("Disabled", "0"), ("Volume", "7")),
                    },
                },
                Capabilities = new Dictionary<string, string>(),
            },
            ["Fitting Configuration"] = new FeatureData
            {
                AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                {
                    ["Side"] = new AdjustmentData { PositionMapData = FeatureWiring.PositionMapDataFor("Side", "int", ("Left", "0"), ("Right", "1")) },
                },
                Capabilities = new Dictionary<string, string>(),
            },
        };

        [Fact]
        public void DiscoveredUserControlsOfferOnlyTheFunctionsTheDeviceHoldsAndWriteTheChosenFunction()
        {
            var wiring = new FeatureWiring();
            // The fitting-configuration data carries the Side parameter; the deserialize step
            // below sets Side from it.
            var context = wiring.CreateContext(UserControlsData(), new HearingAidConfiguration(), factoryOptions: FactoryOptions.Patient);

            // Assert.Single with a predicate fails unless discovery yields exactly one factory for
            // IUserControlsFeature.
            var factory = Assert.Single(new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(context), f => f.ComponentType == typeof(IUserControlsFeature));
            var feature = (IUserControlsFeature)factory.CreateComponent(context);
            // LINQ's Single throws InvalidOperationException unless exactly one
            // fitting-configuration factory is found.
            var fittingConfiguration = new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(context)
                .Single(f => f.ComponentType == typeof(PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature)).CreateComponent(context);
            // Both features are resolved together with the wiring's orchestrator before any
            // gesture is read or written.
            PRINOZO.Common.ComponentFramework.DependencyResolver.Resolve(new[] { feature, fittingConfiguration }, new object[] { wiring.FeatureOrchestrator });
            var tap = feature.Gestures[UserControlGesture.GestureTap];
            // Deserializes TapFunction 0 (Disabled), TapOnboard 0 and Side 0 (Left), so the tap
            // starts disabled on the left aid.
            wiring.Deserialize(("TapFunction", (object)0), ("TapOnboard", 0), ("Side", 0));

            Assert.Equal("UserControl_GestureTap", ((PRINOZO.VirtualFitting.Features.UserControls.Implementation.GestureAdjustment)tap).CatStringKey);
            // Mute is in the gesture's own map but not in the TapHearingAid map, and the test
            // expects the Mute position to be disabled.
            Assert.False(tap.PositionMap[UserControlFunction.Mute].Enabled);
            ReadOnlyModeledInstrumentValues written = null;
            // The handler is attached before the position is set, so it captures that write's
            // data; if no transaction completes, written stays null and the indexing below throws.
            wiring.Orchestrator.SerializationTransactionCompleted += (_, e) => written = e.SerializedData;
            tap.Position = UserControlFunction.Volume;

            // 1 is the Volume entry in the TapFunction map.
            Assert.Equal(1, written[ParameterIdentifier.Parse("TapFunction")]);
            // The expected 7 matches the Volume entry of the TapHearingAid map, not the single "0"
            // entry of the TapOnboard holder.
            Assert.Equal(7, written[ParameterIdentifier.Parse("TapOnboard")]);
            Assert.Equal(UserControlFunctionType.Volume, tap.Position.ToUserControlFunctionType());
        }

        [Fact]
        public void OtherSideFunctionsNameTheKindOfGestureFunctionTheyFollow()
        {
            Assert.Equal(UserControlFunctionType.Tinnitus, UserControlOtherSideE2EFunction.TinnitusLevel.FunctionType);
            Assert.Equal(UserControlFunctionType.AccessoryStream, UserControlOtherSideE2EFunction.AccessoryStreamStartStop.FunctionType);
            // A gesture built from the name "GestureTapTransmitter" counts as
            // transmitter-specific; the plain tap gesture does not.
            Assert.True(new UserControlGesture("GestureTapTransmitter").IsTransmitterSpecificGesture());
            Assert.False(UserControlGesture.GestureTap.IsTransmitterSpecificGesture());
        }

        [Fact]
        public void PowerOffLetsTheWearerChangeEarToEarFromPlatformElevenOn()
        {
            // An empty array means no function type is forced, so only the function and the
            // firmware version decide the result.
            var noneForced = new UserControlFunctionType[0];
            var faraday = new FirmwareConfigurationVersion(10, 3, 9, 2, 0);
            var mozart = new FirmwareConfigurationVersion(21, 1, 1, 1, 0);

            // The version led by 10 gives false for PowerOff, while the version led by 21 gives
            // true.
            Assert.False(UserControlFunction.PowerOff.CanE2EBeChangedByUser(faraday, noneForced));
            Assert.True(UserControlFunction.PowerOff.CanE2EBeChangedByUser(mozart, noneForced));
            // Disabled gives false even on the version where PowerOff gives true.
            Assert.False(UserControlFunction.Disabled.CanE2EBeChangedByUser(mozart, noneForced));
        }

        /// <summary>
        /// Implements IAdjustment&lt;bool&gt; by keeping only Position. Every other member does
        /// nothing and returns null.
        /// </summary>
        public class BoolAdjustment : System.Reflection.DispatchProxy
        {
            public bool Position;
            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
            {
                // The property setter arrives as "set_Position", with the new value in args[0].
                if (targetMethod.Name == "set_Position") Position = (bool)args[0];
                // Returns the boxed field for the getter and null for every other call, including
                // the setter.
                return targetMethod.Name == "get_Position" ? Position : null;
            }
        }

        /// <summary>
        /// A gesture given the manual alert function turns manual emergency management on, and
        /// taking the function away turns it off (the rule runs on the kinds the gestures change between).
        /// </summary>
        [Fact]
        public void ManualAlertGestureTurnsManualEmergencyOnAndOff()
        {
            // The proxy instance is both the IAdjustment<bool> that the rule sees and the
            // BoolAdjustment whose field the test reads back.
            var enabled = System.Reflection.DispatchProxy.Create<IAdjustment<bool>, BoolAdjustment>();
            // The rule takes the adjustment followed by the old and then the new function type,
            // here Volume to ManualAlert.
            ManualEmergencyDependsOnUserControlsRule.Apply(enabled, UserControlFunction.Volume.ToUserControlFunctionType(), UserControlFunction.ManualAlert.ToUserControlFunctionType());
            Assert.True(((BoolAdjustment)(object)enabled).Position);

            ManualEmergencyDependsOnUserControlsRule.Apply(enabled, UserControlFunction.ManualAlert.ToUserControlFunctionType(), UserControlFunction.Mute.ToUserControlFunctionType());
            Assert.False(((BoolAdjustment)(object)enabled).Position);
        }

        /// <summary>
        /// Binaural fitting: the other aid turns ear-to-ear on for its mute gesture, no other mute gesture has it, and
        /// this aid's mute indicator follows the other side's mute function.
        /// </summary>
        [Fact]
        public void OtherAidsMuteEarToEarUpdatesThisAidsMuteIndicator()
        {
            // Given no answers of its own, this is the adjustment the rule is expected to switch
            // on: both Enabled and Position are asserted true.
            var enabled = Answers.Create<IAdjustment<bool>>();
            var mute = Answers.Create<IIndicator>(("get_IndicatorType", _ => IndicatorEvent.Mute), ("get_Enabled", _ => enabled));
            var gesture = Answers.Create<IGestureAdjustment>(("get_Position", _ => UserControlFunction.Mute));
            var otherSideMute = Answers.Create<IAdjustment<bool>>(("get_Position", _ => true));
            // This aid has no gestures; its only ear-to-ear entry is Mute, whose adjustment
            // reports true.
            var userControls = Answers.Create<IUserControlsFeature>(("get_Gestures", _ => new Dictionary<UserControlGesture, IGestureAdjustment>()),
                ("get_OtherSideE2EFunctionEnableAdjustments", _ => new Dictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>> { [UserControlOtherSideE2EFunction.Mute] = otherSideMute }));
            // The other aid's tap gesture reports Mute, which is the function the handler below
            // reacts to.
            var otherSide = Answers.Create<IUserControlsFeature>(("get_Gestures", _ => new Dictionary<UserControlGesture, IGestureAdjustment> { [UserControlGesture.GestureTap] = gesture }));
            // GetUninitializedObject skips every constructor, so the feature holds only the fields
            // set below and everything else stays at its default.
            var feature = (PostNapaIndicatorsFeature)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(PostNapaIndicatorsFeature));
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            // GetField on the derived type does not return a base class's private fields, so both
            // lookups go through IndicatorsFeatureBase.
            typeof(IndicatorsFeatureBase).GetField("UserControlsFeature", flags).SetValue(feature, userControls);
            typeof(IndicatorsFeatureBase).GetField("OtherSideUserControlsFeature", flags).SetValue(feature, otherSide);
            // The rule sees only the mute indicator and receives the same userControls object the
            // feature holds.
            typeof(PostNapaIndicatorsFeature).GetField("_enableUserControlIndicatorsRule", flags).SetValue(feature, new PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules.EnableUserControlIndicatorsRule(
                Answers.Create<IIndicatorsFeature>(("get_Indicators", _ => new Dictionary<IndicatorEvent, IIndicator> { [IndicatorEvent.Mute] = mute })),
                userControls, null, Answers.Create<PRINOZO.VirtualFitting.Features.VolumeControl.IVolumeControlFeature>(), Answers.Create<IHearingAidConfiguration>()));

            // Calls the non-public handler directly, as if the other aid had raised its change for
            // the tap gesture.
            typeof(PostNapaIndicatorsFeature).GetMethod("OtherSideUserControlEarToEarAdjustmentChanged", flags).Invoke(feature, new object[] { otherSide, new E2EAdjustmentChangedEventArgs(gesture, false) });

            Assert.True(enabled.Enabled);
            Assert.True(enabled.Position);
        }

        /// <summary>An adjustment over the given positions that tells its listeners of each change, as the features' adjustments do.</summary>
        public class Choice<T> : System.Reflection.DispatchProxy
        {
            /// <summary>
            /// Public so a test can read the value through a cast without going through the
            /// interface.
            /// </summary>
            public T Position;
            private IPositionMap<T> _map;
            private System.EventHandler<PositionChangedEventArgs<T>> _changed;

            /// <summary>
            /// The first argument is the current position and the rest become the map's keys in
            /// order; the current position does not have to be among them.
            /// </summary>
            public static IAdjustment<T> Create(T position, params T[] positions)
            {
                var adjustment = System.Reflection.DispatchProxy.Create<IAdjustment<T>, Choice<T>>();
                var choice = (Choice<T>)(object)adjustment;
                choice.Position = position;
                // Each key gets a PositionItem built on an empty object array.
                choice._map = new PositionMap<T>(positions.Select(p =>
                    new KeyValuePair<T, IPositionItem>(p, new PositionItem(new object[0]))));
                return adjustment;
            }

            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "get_Position": return Position;
                    case "get_PositionMap": return _map;
                    // Enabled always reads true, so an indicator built on these adjustments is
                    // always on.
                    case "get_Enabled": return true;
                    case "add_PositionChanged": _changed += (System.EventHandler<PositionChangedEventArgs<T>>)args[0]; return null;
                    case "remove_PositionChanged": _changed -= (System.EventHandler<PositionChangedEventArgs<T>>)args[0]; return null;
                    case "set_Position":
                        var old = Position;
                        Position = (T)args[0];
                        // Listeners hear only a real change; setting the same value again raises
                        // nothing. Equals(object, object) also copes with null values of T.
                        if (!Equals(old, Position)) _changed?.Invoke(this, new PositionChangedEventArgs<T>(old, Position));
                        return null;
                }
                // Any member not handled above returns null.
                return null;
            }
        }

        /// <summary>
        /// Fitting: with tinnitus the indicator's phrase on an aid that no longer supports it, choosing a phrase listed
        /// after it drops tinnitus from the choices, and the choice shown is the phrase written to the indicator.
        /// </summary>
        [Fact]
        public void ChoosingAPhraseThatDropsTinnitusShowsThePhraseWrittenToTheIndicator()
        {
            // The current phrase is Tinnitus; the choices are Everyday, Tinnitus, Work and
            // Worship, with Work after Tinnitus.
            var phrase = Choice<IndicatorPhrase>.Create(IndicatorPhrase.Tinnitus, IndicatorPhrase.Everyday, IndicatorPhrase.Tinnitus, IndicatorPhrase.Work, IndicatorPhrase.Worship);
            var style = Choice<IndicatorStyle>.Create(IndicatorStyle.Speech, IndicatorStyle.Speech);
            // Enabled is true, chosen from the positions false and true.
            var enabled = Choice<bool>.Create(true, false, true);
            var language = Choice<IndicatorSpeechLanguage>.Create(IndicatorSpeechLanguage.EnglishMale, IndicatorSpeechLanguage.EnglishMale);
            var environment = Choice<EnvironmentName>.Create(EnvironmentName.Normal, EnvironmentName.Normal);
            var indicator = Answers.Create<IIndicator>(("get_IndicatorPhrase", _ => phrase), ("get_IndicatorStyle", _ => style), ("get_Enabled", _ => enabled));
            var preset = Answers.Create<IIndicatorsFeaturePreset>(("GetDefaultIndicatorPhrase", _ => IndicatorPhrase.Everyday));
            var presets = Answers.Create<PRINOZO.VirtualFitting.Features.Framework.IFeaturePresetCollection<IIndicatorsFeaturePreset>>(("get_Item", _ => preset));
            var feature = Answers.Create<IIndicatorsFeature>(("get_FeaturePresets", _ => presets), ("get_SpeechLanguageAdjustment", _ => language));
            var stimulus = new IndicatorStimulusAdjustment(indicator, feature, Answers.Create<IEnvironmentsFeaturePreset>(("get_Environment", _ => environment)), false, false);
            // Before any change, the stimulus position points at the Tinnitus entry.
            Assert.Equal(IndicatorPhrase.Tinnitus, stimulus.StimulusPositions[stimulus.Position].Phrase);

            // FindIndex returns -1 if no entry has the phrase Work, which would set the position
            // to -1.
            stimulus.Position = stimulus.StimulusPositions.FindIndex(p => p.Phrase == IndicatorPhrase.Work);

            // The choice is written through to the indicator's phrase adjustment.
            Assert.Equal(IndicatorPhrase.Work, phrase.Position);
            // The same index is read against the list as it stands after the change, which checks
            // that the shown entry is still Work.
            Assert.Equal(IndicatorPhrase.Work, stimulus.StimulusPositions[stimulus.Position].Phrase);
        }

        /// <summary>
        /// Fitting: setting an indicator group's tone level to the level it has leaves the group's level alone;
        /// only a lower one steps it down.
        /// </summary>
        [Fact]
        public void SettingAGroupLevelToTheLevelItHasLeavesTheGroupAlone()
        {
            // Captured by the DecrementToneLevel answer, so every call increments it.
            int decrements = 0;
            // The group reports level 10 on every read and says it can both step up and step down.
            var group = Answers.Create<IIndicatorGroup>(("get_ToneLevel", _ => 10), ("get_CanIncrementToneLevel", _ => true),
                ("get_CanDecrementToneLevel", _ => true), ("DecrementToneLevel", _ => decrements++));
            var feature = Answers.Create<IIndicatorsFeature>(("get_IndicatorGroups", _ => new Dictionary<IndicatorGroupId, IIndicatorGroup> { [IndicatorGroupId.VolumeControl] = group }));
            var level = new ProFit.Application.FittingViews.Indicators.IndicatorGroupLevelAdjustment(feature, IndicatorGroupId.VolumeControl, IndicatorStyleCategory.Tone, default);

            // 10 equals the reported level, so no step down is expected.
            level.Position = 10;
            Assert.Equal(0, decrements);
            // The group still reports 10, so 5 is lower, and the test expects exactly one
            // DecrementToneLevel call.
            level.Position = 5;
            Assert.Equal(1, decrements);
        }

        /// <summary>
        /// Fitting: a tone level over indicators whose level ranges differ goes to the highest and the lowest level
        /// that any of them takes, and then reports itself at its maximum and minimum.
        /// </summary>
        [Fact]
        public void CombinedToneLevelGoesToTheHighestAndLowestLevelOfItsIndicators()
        {
            // The first level ranges over 0, 5 and 10 and the second over -10, -5 and 0; both
            // start at 0, so the combined extremes are 10 and -10.
            var level = new ProFit.Application.FittingViews.Indicators.MultiToneLevelAdjustmentProxy(new[] { Choice<int>.Create(0, 0, 5, 10), Choice<int>.Create(0, -10, -5, 0) });

            level.SetToMax();
            Assert.Equal(10, level.Position);
            Assert.True(level.IsMax);
            level.SetToMin();
            Assert.Equal(-10, level.Position);
            Assert.True(level.IsMin);
        }

        [Fact]
        public void IndicatorEventsFallIntoTheirLevelGroupsAndAllHoldsEveryOne()
        {
            // VCMax falls in the volume-control group, balance and emergency-management events in
            // their own groups, and LowBattery in no group.
            Assert.Equal(IndicatorGroupId.VolumeControl, IndicatorEvent.VCMax.GetGroupId());
            Assert.Equal(IndicatorGroupId.Balance, IndicatorEvent.BalanceIncrease.GetGroupId());
            Assert.Equal(IndicatorGroupId.EmergencyManagement, IndicatorEvent.EmergencyManagementAlertSent.GetGroupId());
            Assert.Equal(IndicatorGroupId.None, IndicatorEvent.LowBattery.GetGroupId());
            Assert.Equal(IndicatorStyleCategory.Tone, IndicatorStyle.WarbleTone.Category);
            // ToneWithPostCue counts as a pure tone; WarbleTone is a tone-category style that does
            // not.
            Assert.True(IndicatorStyle.ToneWithPostCue.IsPureTone);
            Assert.False(IndicatorStyle.WarbleTone.IsPureTone);
        }
    }
}
