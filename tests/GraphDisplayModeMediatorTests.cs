using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.Main;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Xunit;
using Answers = ProFit.Tests.FittingServices.FittingServicesTests.Answers;

namespace ProFit.Tests.GraphDisplay
{
    /// <summary>
    /// The graph display mediator (042) as ProFitFittingController.OnStateInitialized makes it, over the fitting's data
    /// manager holding the start's level unit, coupler and stimulus, and the display menu's choices through it to the
    /// data manager the graphs read. The data manager's instruments, the views and the application controller are
    /// answered (WPF, devices); the data manager's setters and transactions are its own. The application controller is
    /// a static, so these run apart from the tests that run in parallel.
    /// </summary>
    [CollectionDefinition(nameof(GraphDisplayModeMediatorTests), DisableParallelization = true)]
    [Collection(nameof(GraphDisplayModeMediatorTests))]
    public class GraphDisplayModeMediatorTests : IDisposable
    {
        private readonly FittingDataManager _data = (FittingDataManager)RuntimeHelpers.GetUninitializedObject(typeof(FittingDataManager));
        private readonly ProFitController _app = (ProFitController)RuntimeHelpers.GetUninitializedObject(typeof(ProFitController));

        public GraphDisplayModeMediatorTests()
        {
            var instrument = Answers.Create<IFittingInstrument>(("get_ModelAndTargetParameters", _ => Answers.Create<IModelAndTargetParameters>()));
            Set(_data, "_fittingInstruments", new Pair<IFittingInstrument>(instrument, instrument));
            Set(_data, "_realTimeManager", new RealTimeManager(Answers.Create<ProFit.Framework.Communications.ICommunicationsManager>(), null));
            var side = Answers.Create<IEventTransactionManager>();
            Set(_data, "_binauralEventTransactionManager", new BinauralEventTransactionManager(side, side,
                Answers.Create<ProFit.Framework.Undo.IUndoManager>(), Answers.Create<ISessionNotesAdjustmentEngine>()));
            // FittingDataManager.BindToInstrument copies the instrument's values: ModelAndTargetParameters maps the shipped
            // default graphical view (057 ProFit_Default.xml: 4), the stimulus is the shipped preference's (0, 047: Sinusoid).
            _data.Coupler = FromShippedView<CouplerMode>("GetCouplerFromGraphicalDisplay");
            _data.LevelUnit = FromShippedView<LevelUnit>("GetLevelUnitFromGraphicalDisplay");
            _data.InputStimulus = InputStimulusType.Sinusoid;
            typeof(NavigationController).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _app);
            typeof(ProFitController).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _app);
        }

        public void Dispose()
        {
            typeof(NavigationController).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ProFitController).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static T FromShippedView<T>(string map) =>
            (T)typeof(ModelAndTargetParameters).GetMethod(map, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { (GraphicalViewType)4 });

        private static void Set(object target, string field, object value)
        {
            var type = target.GetType();
            while (type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) == null)
            {
                type = type.BaseType;
            }

            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>The mediator made as the fitting controller makes it, with the fitting view on top that lacks the given features.</summary>
        private GraphDisplayModeMediator Start(params FittingFeatures[] lacking)
        {
            Set(_app, "_activeView", Answers.Create<IFittingView>(("SupportsFeature", args => !lacking.Contains((FittingFeatures)args[0]))));
            var model = (FittingModel)RuntimeHelpers.GetUninitializedObject(typeof(FittingModel));
            Set(model, "<FittingDataManager>k__BackingField", _data);
            var controller = (ProFitFittingController)RuntimeHelpers.GetUninitializedObject(typeof(ProFitFittingController));
            Set(controller, "_model", model);
            return new GraphDisplayModeMediator(controller);
        }

        /// <summary>The display mode a Display menu command (042 Commands/Menu) sets.</summary>
        private static GraphDisplayModeChange Menu(string command)
        {
            var type = typeof(GraphDisplayModeMediator).Assembly.GetType("ProFit.Application.Main.Commands.Menu.ChangeGraphDisplayMode_" + command + "_Command");
            return (GraphDisplayModeChange)type.GetProperty("DisplayMode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RuntimeHelpers.GetUninitializedObject(type));
        }

        [Fact]
        public void AFittingStartShowsTheOutputGraphAndTheDisplayMenuSetsTheGraphsUnitAndCoupler()
        {
            var mediator = Start();
            Assert.Equal(GraphDisplayType.FrequencyOutput, mediator.CurrentGraphDisplayType);
            Assert.Equal(CouplerMode.TwoCc, mediator.Coupler);

            // The graphs (096 VerticalAxisRangeViewModel, FineTuningViewModel) read Gain or dBSPL, the axis title 2cc or real ear.
            foreach (var (command, unit, coupler, stimulus) in new[]
                     {
                         ("2CG", LevelUnit.Gain, CouplerMode.TwoCc, InputStimulusType.Sinusoid),
                         ("SIG", LevelUnit.Gain, CouplerMode.RealEar, InputStimulusType.Sinusoid),
                         ("SRESPL", LevelUnit.dBSPL, CouplerMode.RealEar, InputStimulusType.Sinusoid),
                         ("InputStimulusSpeech", LevelUnit.dBSPL, CouplerMode.RealEar, InputStimulusType.Speech),
                         ("2CSPL", LevelUnit.dBSPL, CouplerMode.TwoCc, InputStimulusType.Speech),
                         ("Multicurve", LevelUnit.dBSPL, CouplerMode.TwoCc, InputStimulusType.Speech),
                     })
            {
                var change = Menu(command);
                Assert.True(mediator.CanSetDisplayMode(change), command);
                mediator.SetDefaultDisplayMode(change);
                Assert.True(mediator.IsInDisplayMode(change), command);
                Assert.Equal((unit, coupler, stimulus), (_data.LevelUnit, _data.Coupler, _data.InputStimulus));
            }

            Assert.True(mediator.ShowingMultiCurve);
        }

        // A fitting screen that lacks the 2cc coupler and speech: their commands are disabled, and a choice of them
        // falls back to real ear and sinusoid; the real-ear switch gives the output graph on real ear.
        [Fact]
        public void AScreenLackingAChoiceDisablesItsCommandAndTheRefreshFallsBackToTheOtherValue()
        {
            var mediator = Start(FittingFeatures.OccludedCoupler, FittingFeatures.NoiseInputStimulus);
            Assert.False(mediator.CanSetDisplayMode(Menu("2CG")));
            Assert.False(mediator.CanSetDisplayMode(Menu("InputStimulusSpeech")));
            Assert.True(mediator.CanSetDisplayMode(Menu("SIG")));

            mediator.SetDefaultDisplayMode(Menu("2CG"));
            mediator.SetDefaultDisplayMode(Menu("InputStimulusSpeech"));
            Assert.Equal((LevelUnit.Gain, CouplerMode.RealEar, InputStimulusType.Sinusoid), (_data.LevelUnit, _data.Coupler, _data.InputStimulus));
            Assert.True(mediator.ShowingGain);

            mediator.SwitchToRealEarResponse();
            Assert.Equal((LevelUnit.dBSPL, CouplerMode.RealEar), (_data.LevelUnit, _data.Coupler));
            Assert.False(mediator.ShowingGain);
        }
    }
}
