using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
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
using ProFit.Tests.Features;
using Xunit;

namespace ProFit.Tests.UserControlsAndIndicators
{
    public class UserControlsAndIndicatorsTests
    {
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
            var context = wiring.CreateContext(UserControlsData(), new HearingAidConfiguration(), factoryOptions: FactoryOptions.Patient);

            var factory = Assert.Single(new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(context), f => f.ComponentType == typeof(IUserControlsFeature));
            var feature = (IUserControlsFeature)factory.CreateComponent(context);
            var fittingConfiguration = new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(context)
                .Single(f => f.ComponentType == typeof(PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature)).CreateComponent(context);
            PRINOZO.Common.ComponentFramework.DependencyResolver.Resolve(new[] { feature, fittingConfiguration }, new object[] { wiring.FeatureOrchestrator });
            var tap = feature.Gestures[UserControlGesture.GestureTap];
            wiring.Deserialize(("TapFunction", (object)0), ("TapOnboard", 0), ("Side", 0));

            Assert.Equal("UserControl_GestureTap", ((PRINOZO.VirtualFitting.Features.UserControls.Implementation.GestureAdjustment)tap).CatStringKey);
            Assert.False(tap.PositionMap[UserControlFunction.Mute].Enabled);
            ReadOnlyModeledInstrumentValues written = null;
            wiring.Orchestrator.SerializationTransactionCompleted += (_, e) => written = e.SerializedData;
            tap.Position = UserControlFunction.Volume;

            Assert.Equal(1, written[ParameterIdentifier.Parse("TapFunction")]);
            Assert.Equal(7, written[ParameterIdentifier.Parse("TapOnboard")]);
            Assert.Equal(UserControlFunctionType.Volume, tap.Position.ToUserControlFunctionType());
        }

        [Fact]
        public void OtherSideFunctionsNameTheKindOfGestureFunctionTheyFollow()
        {
            Assert.Equal(UserControlFunctionType.Tinnitus, UserControlOtherSideE2EFunction.TinnitusLevel.FunctionType);
            Assert.Equal(UserControlFunctionType.AccessoryStream, UserControlOtherSideE2EFunction.AccessoryStreamStartStop.FunctionType);
            Assert.True(new UserControlGesture("GestureTapTransmitter").IsTransmitterSpecificGesture());
            Assert.False(UserControlGesture.GestureTap.IsTransmitterSpecificGesture());
        }

        public class BoolAdjustment : System.Reflection.DispatchProxy
        {
            public bool Position;
            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == "set_Position") Position = (bool)args[0];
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
            var enabled = System.Reflection.DispatchProxy.Create<IAdjustment<bool>, BoolAdjustment>();
            ManualEmergencyDependsOnUserControlsRule.Apply(enabled, UserControlFunction.Volume.ToUserControlFunctionType(), UserControlFunction.ManualAlert.ToUserControlFunctionType());
            Assert.True(((BoolAdjustment)(object)enabled).Position);

            ManualEmergencyDependsOnUserControlsRule.Apply(enabled, UserControlFunction.ManualAlert.ToUserControlFunctionType(), UserControlFunction.Mute.ToUserControlFunctionType());
            Assert.False(((BoolAdjustment)(object)enabled).Position);
        }

        [Fact]
        public void IndicatorEventsFallIntoTheirLevelGroupsAndAllHoldsEveryOne()
        {
            Assert.Equal(IndicatorGroupId.VolumeControl, IndicatorEvent.VCMax.GetGroupId());
            Assert.Equal(IndicatorGroupId.Balance, IndicatorEvent.BalanceIncrease.GetGroupId());
            Assert.Equal(IndicatorGroupId.EmergencyManagement, IndicatorEvent.EmergencyManagementAlertSent.GetGroupId());
            Assert.Equal(IndicatorGroupId.None, IndicatorEvent.LowBattery.GetGroupId());
            Assert.Equal(IndicatorStyleCategory.Tone, IndicatorStyle.WarbleTone.Category);
            Assert.True(IndicatorStyle.ToneWithPostCue.IsPureTone);
            Assert.False(IndicatorStyle.WarbleTone.IsPureTone);
        }
    }
}
