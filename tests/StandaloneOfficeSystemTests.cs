/*
 * Tests the standalone office system on temporary library folders. Each test first puts aside the
 * process-wide root and library, and the tests share a named xUnit collection so they do not run
 * in parallel. A root is initialized on the folder and a test observer supplies the patient. In
 * the first test an audiogram enters as raw format-200 bytes, and after a second Initialize on the
 * same folder the patient and audiogram must read back. The second test saves a notes journal in a
 * fitting session and finds it again by id. RightAirConduction builds the audiogram bytes by
 * marshalling a session structure to and from a pinned buffer.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using MineDex.OfficeSystem.Standalone;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.OfficeSystem;
using ProFit.OfficeSystem.OfficeSystem.Items;
using ProFit.OfficeSystem.Standalone;
using Xunit;
using Zenrovio.AudiogramModule.Data.Audiological200;

namespace ProFit.Tests.OfficeSystem
{
    /// <summary>
    /// Patient data on the standalone office system (029): the patient entered for a session is stored in the
    /// library folder and read back when the root starts on that folder again, and an audiogram the
    /// audiogram module hands back in NOAH format 200 is kept and read back as the client's audiogram.
    /// </summary>
    [Collection("OfficeSystems")]
    public class StandaloneOfficeSystemTests
    {
        [Fact]
        public void PatientAndAudiogramAreStoredAndReadBack()
        {
            // The using declaration runs Dispose when the method ends, after the finally block, so
            // the root is disposed before the earlier singletons are put back.
            using var singletons = new OfficeSystemSingletons();
            string folder = Directory.CreateTempSubdirectory("profit-standalone-").FullName;
            try
            {
                var root = SARoot.Instance;
                // The observer hands back this patient whenever the root asks for one.
                var observer = new Observer { Patient = new OfflinePatient("Ada Lovelace", new DateTime(1950, 12, 10), OfficeSystemClientGender.Female) };
                root.UIObserver = observer;
                // A fresh folder must initialize, and the current client then starts
                // uninitialized.
                Assert.True(root.Initialize(new object[] { folder, null }, () => null));
                Assert.True(root.CurrentClient.IsUninitialized);

                Assert.True(root.PromptForCurrentPatient());
                // 1000 Hz at 35 dB, passed as format-200 bytes.
                root.ClientlessAudiogramProvider.UpdateClientlessAudiogramViaNOAHCompliantData(OfficeSystemAudiogramFormat.HIMSA_FORMAT_200, RightAirConduction(1000, 35));

                // Started again on the same folder, the root reads the stored patient.
                Assert.True(root.Initialize(new object[] { folder, null }, () => null));
                var client = root.CurrentClient;
                // The stored name must come back split at its space into first and last name.
                Assert.Equal(("Ada", "Lovelace", new DateTime(1950, 12, 10), OfficeSystemClientGender.Female), (client.FirstName, client.LastName, client.BirthDate, client.Gender));

                var audiogram = root.ClientlessAudiogramProvider.ClientlessAudiogram.Xml;
                // Only points on the ATLCurve are compared; the threshold stored as 350 tenths
                // must read back as 35.
                var points = audiogram.GetElementsByTagName("Audiogram").Cast<System.Xml.XmlElement>()
                    .Where(p => p["Curve"]?.InnerText == "ATLCurve").Select(p => (p["Side"].InnerText, p["Key"].InnerText, p["Value"].InnerText));
                Assert.Equal(new[] { ("Right", "1000", "35") }, points);
            }
            finally
            {
                SARoot.DisposeCurrentInstance();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A session's notes (a journal, a record type the file's readable copy has no decoding for) are saved and read back.</summary>
        [Fact]
        public void SessionNotesAreSavedAndReadBack()
        {
            using var singletons = new OfficeSystemSingletons();
            string folder = Directory.CreateTempSubdirectory("profit-standalone-").FullName;
            try
            {
                var root = SARoot.Instance;
                root.UIObserver = new Observer { Patient = new OfflinePatient("Ada Lovelace", new DateTime(1950, 12, 10), OfficeSystemClientGender.Female) };
                Assert.True(root.Initialize(new object[] { folder, null }, () => null));
                Assert.True(root.PromptForCurrentPatient());

                var library = OfficeSystemLibrary.Instance;
                // A session-notes journal is created by the library's factory, added to a new
                // session, and saved under a description.
                var notes = library.ItemFactory.CreateJournal(OfficeSystemJournalSubType.SessionNotes);
                var session = new OfficeSystemFittingSession();
                session.Add(notes);
                session.Save("Follow-up", DateTime.UtcNow);

                // The item is found by the journal's id and rebuilt, and its description must
                // equal the one given to Save.
                Assert.Equal("Follow-up", ((IOfficeSystemJournal)library.ItemFactory.CreateItem(library.FindItem(notes.Id))).UserDescription);
            }
            finally
            {
                SARoot.DisposeCurrentInstance();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A NOAH format 200 audio session holding one right air-conduction threshold (in tenths of a dB).</summary>
        internal static byte[] RightAirConduction(short frequency, short thresholdDb)
        {
            // The buffer is exactly one session structure and is pinned, so its address stays
            // fixed while the structure is copied out and back.
            var bytes = new byte[TAudioSession.SessionSize];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var session = Marshal.PtrToStructure<TAudioSession>(handle.AddrOfPinnedObject());
                // Every curve is first marked as having no output, so only curve 0 counts as a
                // measurement.
                for (int i = 0; i < session.ToneTHRAudiogram.Length; i++)
                {
                    session.ToneTHRAudiogram[i].MeasCond.SignalOutput1 = TSignalOutput.soEmpty;
                }
                var curve = session.ToneTHRAudiogram[0];
                curve.MeasCond.SignalOutput1 = TSignalOutput.soPhones;
                curve.MeasCond.SignalType1 = TSignalType.stSine;
                curve.MeasCond.dBWeighting1 = TdBWeighting.dBWHL;
                // Intensity is kept in tenths of a dB: 35 becomes 350.
                curve.Curve[0] = new TTonePoint { Freq1 = frequency, Intensity1 = (short)(thresholdDb * 10), Status = TPointStatus.psActive };
                // The edited curve is stored back into the array before the session is written to
                // the buffer.
                session.ToneTHRAudiogram[0] = curve;
                // false: the structure written over is not destroyed first.
                Marshal.StructureToPtr(session, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                // Unpins the buffer even when marshalling throws.
                handle.Free();
            }
            return bytes;
        }

        /// <summary>
        /// Answers only what these tests need: the audiogram module and printing throw
        /// NotSupportedException, no fitting session is ever active, and exits are always allowed.
        /// </summary>
        private sealed class Observer : IStandaloneObserver
        {
            public OfflinePatient Patient { get; set; }

            public OfflinePatient PromptForOfflinePatient() => Patient;

            public bool LaunchStandaloneAudiogramModule(byte[] audiogramData, out byte[] updatedAudiogramData, out bool didUpdateAudiogramData, out OfficeSystemAudiogramFormat audiogramFormat,
                out bool printAudiogram, Pair<IAudiogram> nextGenAudiograms = null, bool displaySidebar = false, string filePath = null) => throw new NotSupportedException();

            public void PrintAudiogram() => throw new NotSupportedException();

            public bool IsFittingSessionActive => false;

            public bool AttemptExitSession(bool isShuttingDown = false, string savePromptMessage = null, string exitPromptMessage = null, string exitPromptCaption = null,
                CustomMessageBoxIcon? exitPromptIcon = null) => true;

            public void NavigateToWelcome()
            {
            }
        }
    }

    /// <summary>
    /// The office-system root and library are one per process: a test of one office system puts its
    /// own in their place and gives the earlier ones back when done.
    /// </summary>
    internal sealed class OfficeSystemSingletons : IDisposable
    {
        /// <summary>
        /// Private static instance fields, reached by reflection because the classes hold one
        /// instance per process.
        /// </summary>
        private static readonly FieldInfo Library = typeof(OfficeSystemLibrary).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo Root = typeof(OfficeSystemRoot).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Field initializers run before the constructor body, so the earlier instances are
        /// captured before they are cleared.
        /// </summary>
        private readonly object _library = Library.GetValue(null);
        private readonly object _root = Root.GetValue(null);

        public OfficeSystemSingletons()
        {
            // Cleared so a test does not see an earlier test's root or library.
            Library.SetValue(null, null);
            Root.SetValue(null, null);
        }

        public void Dispose()
        {
            // Puts the captured instances back and drops whatever the test created.
            Library.SetValue(null, _library);
            Root.SetValue(null, _root);
        }
    }
}
