using System.Globalization;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Xunit;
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
    }
}
