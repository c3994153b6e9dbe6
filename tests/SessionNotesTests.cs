using System.Globalization;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Tests.SessionNotes
{
    /// <summary>
    /// The session notes' text of an adjustment: the details the factory's table gives an adjustment, and the
    /// before/after line its context writes for the undo list and the notes.
    /// </summary>
    [Collection("TranslationContext")]
    public class SessionNotesTests
    {
        [Fact]
        public void ABinauralChangeThatDiffersPerEarListsEachEarWithItsPreset()
        {
            var details = SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.SoundCheck, ("Sound check", "Sound check"), presetIndex: 0);
            var context = new BeforeAfterSessionNotesAdjustmentContext(details, FittingSide.Binaural, null,
                new Pair<(string localizedPositionBefore, string localizedPositionAfter)> { [Side.Left] = ("2", "3"), [Side.Right] = ("2", "4") },
                new Pair<(string normalizedPositionBefore, string normalizedPositionAfter)> { [Side.Left] = ("2", "3"), [Side.Right] = ("2", "4") });

            Assert.IsType<BeforeAfterSessionNotesAdjustmentDetails>(details);
            Assert.Equal($"Sound check: 2 » 3 ({UITranslator.GetString(ProFitStringKeys.ProFit_Sidebar_LeftEar)}){CultureInfo.CurrentCulture.TextInfo.ListSeparator} "
                + $"2 » 4 ({UITranslator.GetString(ProFitStringKeys.ProFit_Sidebar_RightEar)}) [1]", context.UndoText);
        }

        // Fitting: the quick fit's controls, the fine tuning (streaming too) and the tinnitus table note their steps under names the
        // note table holds under others: each up step is a note of the table's feature, counted as the table counts it.
        [Fact]
        public void TheQuickFitFineTuningAndTinnitusStepsAreNoted()
        {
            static SessionNotesAdjustmentDetails Plain(SessionNotesAdjustment a) => SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(a, 0);
            static SessionNotesAdjustmentDetails Band(SessionNotesAdjustment a) => SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(a, ("1000 Hz", "1000 Hz"), 0);
            var dB = UITranslator.GetString(ProFitStringKeys.Gl_DecibelSingular);
            var left = UITranslator.GetString(ProFitStringKeys.Side_Left_InitialL);

            foreach (var (details, feature, undoText) in new[]
            {
                (Plain(SessionNotesAdjustment.OcclusionControl), SessionNotesFeature.QuickFit, $"+2 {dB} {UITranslator.GetString(ProFitStringKeys.US_QF_Button_Occlusion_Text)} [1] {left}"),
                (Plain(SessionNotesAdjustment.MusicGainLow), SessionNotesFeature.QuickFit, $"+2 {dB} {UITranslator.GetString(ProFitStringKeys.US_QF_Bass_Text)} [1] {left}"),
                (Band(SessionNotesAdjustment.FineTuningAdjustment), SessionNotesFeature.QuickFit, $"+2 {dB} 1000 Hz [1] {left}"),
                (Band(SessionNotesAdjustment.FirstFit), SessionNotesFeature.AudioStreaming, $"+2 {dB} 1000 Hz [1] {left}"),
                // the tinnitus steps count five a step and have no text of their own
                (Plain(SessionNotesAdjustment.TinnitusFineTuning), SessionNotesFeature.Tinnitus, $"+5 {dB}  [1] {left}"),
            })
            {
                var provider = Answers.Create<ISessionNotesProvider>(("get_SessionNotesDetails", _ => details));

                var note = SessionNotesEventTransactionContextFactory.CreateMonauralEventTransactionContext(provider, Side.Left, true, "up").SessionNotesAdjustmentContext;

                Assert.Equal(feature, Assert.IsType<UpDownSessionNotesAdjustmentContext>(note).Details.Feature);
                Assert.Equal(undoText, note.UndoText);
            }
        }

        // Stored sessions: notes read back from a stored session hold no instrument adapters; their text (the session toast's) still
        // comes out, without the hearing-aid section.
        [Fact]
        public void StoredNotesWithoutInstrumentsGiveTheirText()
        {
            var notes = new SessionNotesModel { Notes = "Feedback at 2 kHz" };

            Assert.Contains("Feedback at 2 kHz", notes.Markdown);
        }

        // Fitting: a note the table holds no entry for (the auto fit watcher's run) is dropped: the watcher's handler runs on.
        [Fact]
        public void TheAutoFitWatcherDropsTheNoteNoEntryHolds()
        {
            EventHandler<EventArgs> cleared = null;
            var subFeature = Answers.Create<IAcousticModelOptimizationV3SubFeature>(("get_IsAutoFitDataInUse", _ => true),
                ("add_MeasuredRealEarDataCleared", a => cleared = (EventHandler<EventArgs>)a[0]));
            var gainAcclimation = Answers.Create<IGainAcclimationFeature>(("get_AutomaticGainAcclimation", _ =>
                Answers.Create<IAutomaticGainAcclimationSubFeature>(("get_IsEnabled", _ => Answers.Create<IAdjustment<bool>>()))));
            var instrument = Answers.Create<IFittingInstrument>();
            using var engine = new AdjustmentEngine();
            using var watcher = new AutoFitEventStateWatcher(instrument, Answers.Create<IAutoFitResultCache>(), Answers.Create<IFeedbackCancellationFeature>(),
                Answers.Create<IMeasuredRealEarDataFeature>(), subFeature, Answers.Create<ISideConnectionStatusServices>(), gainAcclimation,
                new AcousticModelUpdateDataManager(instrument), engine, Side.Left);

            Assert.Null(Record.Exception(() => cleared(null, EventArgs.Empty)));
        }
    }
}
