using System.Reflection;
using System.Runtime.CompilerServices;
using MineDex.OfficeSystem.Standalone;
using ProFit.Application.GlobalViews.AudiogramEditor;
using Zenrovio.AudiogramModule.Data;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Noah4;
using ProFit.OfficeSystem.Noah4Zendavex;
using ProFit.OfficeSystem.RawDataProvider;
using ProFit.Tests.ModuleApiProxy;
using ProFit.Tests.OfficeSystem;
using Xunit;

namespace ProFit.Tests.Noah4
{
    /// <summary>The office-system roots and libraries are one per process, and the module API library one per process.</summary>
    [CollectionDefinition("OfficeSystems")]
    public class OfficeSystemsCollection : ICollectionFixture<ProxyFixture>
    {
    }

    /// <summary>
    /// Patient data on the Noah 4 office system: the module API the Noah 4 root creates (108's
    /// Noah4ZendavexApi) on the module API proxy stand-in reads the current patient, and an audiogram
    /// saved as a Noah 4 action is read back from the patient's sessions with its data.
    /// </summary>
    [Collection("OfficeSystems")]
    public class Noah4OfficeSystemTests
    {
        [Fact]
        public void PatientAndAudiogramAreStoredAndReadBackThroughTheProxy()
        {
            using var singletons = new OfficeSystemSingletons();
            // The Noah 4 actions read the process's office-system root (its session-timestamp rule).
            // Noah4Root can't stand on this host (its library reads the application paths through
            // advapi32), so the standalone root stands in as that root.
            Assert.NotNull(SARoot.Instance);
            ManufacturerInfos.Instance.SetProFitManufacturerInfoByModuleID((int)ModuleIDEnum.ZenrovioFitting);
            var api = new Noah4ZendavexApi(new CallbackHandler(), null, notification => { });
            api.Connect(8);
            try
            {
                Assert.Equal(("Test", "Patient"), (api.CurrentPatient.FirstName, api.CurrentPatient.LastName));

                byte[] audiogramData = StandaloneOfficeSystemTests.RightAirConduction(1000, 35);
                var sessionTimestamp = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
                var action = api.CreateNewAction(ItemRecordType.TestAud);
                action.ActionGroup = sessionTimestamp;
                action.Description = "audiogram";
                action.DataType.Format = (short)OfficeSystemAudiogramFormat.HIMSA_FORMAT_200;
                action.SetPublicData(audiogramData);
                action.Save();

                var sessions = api.CurrentPatient.Sessions;
                var stored = Assert.Single(Enumerable.Range(0, sessions.Count)
                    .SelectMany(i => { var actions = sessions.GetSession(i).Actions; return Enumerable.Range(0, actions.Count).Select(actions.GetAction); })
                    .Where(a => a.DataType.Code == (short)ItemRecordType.TestAud));
                try
                {
                    Assert.Equal(("audiogram", (short)200, sessionTimestamp), (stored.Description, stored.DataType.Format, stored.ActionGroup.ToUniversalTime()));
                    var parser = new AudiogramParser();
                    Assert.True(parser.SetBlob(OfficeSystemAudiogramFormat.HIMSA_FORMAT_200, stored.GetPublicData()));
                    Assert.Equal(35, parser.GetTHRCurve(AudiogramSide.sideRight, ConductionEnum.AirConduction)[1000].Score);
                }
                finally
                {
                    stored.Delete();
                }
            }
            finally
            {
                api.Disconnect();
                api.Dispose();
                SARoot.DisposeCurrentInstance();
            }
        }

        // Stored sessions on Noah 4: a fitting session saved as an action of the connected module is read back among the actions the
        // Noah 4 library keeps (those of a supported module), and saved again in place, as an earlier day's session may be.
        [Fact]
        public void FittingSessionSavedIntoNoah4IsReadBackAndSavedAgain()
        {
            using var singletons = new OfficeSystemSingletons();
            Assert.NotNull(SARoot.Instance);
            ManufacturerInfos.Instance.SetProFitManufacturerInfoByModuleID((int)ModuleIDEnum.ZenrovioFitting);
            var api = new Noah4ZendavexApi(new CallbackHandler(), null, notification => { });
            api.Connect((int)ModuleIDEnum.ZenrovioFitting);
            try
            {
                var session = api.CreateNewAction(ItemRecordType.FittingSession);
                session.ActionGroup = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
                session.Description = "fitting";
                session.SetPrivateData(new byte[] { 1, 2, 3 });
                session.Save();

                IAction ReadBack()
                {
                    var sessions = api.CurrentPatient.Sessions;
                    return Assert.Single(Enumerable.Range(0, sessions.Count)
                        .SelectMany(i => { var actions = sessions.GetSession(i).Actions; return Enumerable.Range(0, actions.Count).Select(actions.GetAction); }),
                        a => a.DataType.Code == (short)ItemRecordType.FittingSession && ManufacturerInfos.IsModuleDataSupported(a.ModuleId));
                }

                var stored = ReadBack();
                Assert.Equal(new byte[] { 1, 2, 3 }, stored.GetPrivateData());
                Assert.True(api.EditOldActionsAllowed);
                stored.SetPrivateData(new byte[] { 4, 5 });
                stored.Save();
                Assert.Equal(new byte[] { 4, 5 }, ReadBack().GetPrivateData());
                stored.Delete();
            }
            finally
            {
                api.Disconnect();
                api.Dispose();
                SARoot.DisposeCurrentInstance();
            }
        }
        // Patient data with the Noah 4 host and no Noah: the audiogram the editor hands back through the null module API is kept as
        // the clientless audiogram, read by the Noah 4 library's parser (format 200 only), and handed to the editor again.
        [Fact]
        public void ClientlessAudiogramEditedWithoutNoahIsKeptAndHandedBackToTheEditor()
        {
            using var singletons = new OfficeSystemSingletons();
            var rootField = typeof(Noah4Root).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            object earlierRoot = rootField.GetValue(null);
            // Noah4Root can't stand on this host (see above): the module API reaches a root made without its constructor.
            var root = (Noah4Root)RuntimeHelpers.GetUninitializedObject(typeof(Noah4Root));
            rootField.SetValue(null, root);
            // Its library likewise (its static fields read the application paths): one in place, not constructed.
            typeof(OfficeSystemLibrary).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(Noah4Root).Assembly.GetType("ProFit.OfficeSystem.Noah4.Noah4Library")));
            try
            {
                // The editor as the host shows it (024's observer): the audiogram it writes, in the format it reports.
                var curve = new AudiogramCurve { Side = Zenrovio.AudiogramModule.Data.Side.Right, CurveType = PureToneAudiogramType.AirConverted };
                curve.ObservableCurvePoints.Add(new AudiogramPoint { Frequency = 1000, Level = 35 });
                var session = new SessionData();
                session.AddPureToneAudiogram(curve.GetPureToneAudiogram());
                byte[] edited = new DataConverter200().GetAudiogramData(session);
                var handedIn = new List<byte[]>();
                root.UIObserver = OfficeSystemTests.Answering<INoah4Observer>.With((name, args) =>
                {
                    Assert.Equal(nameof(INoah4Observer.LaunchStandaloneAudiogramModule), name);
                    handedIn.Add((byte[])args[0]);
                    (args[1], args[2], args[3], args[4]) = (edited, true, OfficeSystemAudiogramFormat.Format200, false);
                    return true;
                });
                var moduleApi = new NullModuleAPIWrapper();

                moduleApi.LaunchWithAction(NullModuleAPIWrapper.STANDALONE_AUDIOGRAM_MODULE_NAME);
                moduleApi.LaunchWithAction(NullModuleAPIWrapper.STANDALONE_AUDIOGRAM_MODULE_NAME);

                Assert.Equal(new[] { null, edited }, handedIn);
                var points = root.ClientlessAudiogramProvider.ClientlessAudiogram.Xml.GetElementsByTagName("Audiogram").Cast<System.Xml.XmlElement>()
                    .Where(p => p["Curve"]?.InnerText == "ATLCurve").Select(p => (p["Side"].InnerText, p["Key"].InnerText, p["Value"].InnerText));
                Assert.Equal(new[] { ("Right", "1000", "35") }, points);
                var reopened = new DataConverter200().SetAudiogramData(handedIn[1]).GetPointsForToneCurve(PureToneAudiogramType.AirConverted, Zenrovio.AudiogramModule.Data.Side.Right);
                Assert.Equal(35d, new AudiogramPoint(Assert.Single(reopened.Cast<TonePoint>())).Level);
            }
            finally
            {
                rootField.SetValue(null, earlierRoot);
            }
        }
}
}
