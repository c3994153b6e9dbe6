/*
 * Runs the patient-data layer against an in-memory store. Items made by the library's item factory
 * are saved into MemoryLibrary, either as whole sessions or as single records, and read back
 * through BuildSessionsCollection, which groups records by session timestamp. Other tests call the
 * blob helpers, the audiogram parser, the user manager, data encryption and action-data
 * compression directly. Patient-base interfaces are faked with Answering<T>, which sends every
 * call to one lambda keyed by method name, so each test decides which calls answer and which
 * throw. Every test gets the shared library through Library, and the class sits in one xUnit
 * collection so these tests never run in parallel over that shared store.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using MineDex.OfficeSystem.RawDataProvider;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.OfficeSystem.Items;
using ProFit.OfficeSystem.PatientBase;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using System.Reflection;
using System.Runtime.InteropServices;
using ProFit.OfficeSystem.RawDataProvider;
using Zenrovio.AudiogramModule.Data.Audiological200;
using Xunit;

namespace ProFit.Tests.OfficeSystem
{
    /// <summary>
    /// Patient data: session items saved through the office-system library into its store and read back
    /// as sessions, the rules that group stored records into sessions, the record blobs, and the
    /// PatientBase data encryption and action-data compression.
    /// </summary>
    [Collection("OfficeSystems")]
    public class OfficeSystemTests
    {
        /// <summary>
        /// Two UTC session timestamps a week apart. FineTuning is the later one, so it must come
        /// first in the newest-first session list, and records saved with the same timestamp are
        /// expected to land in one session.
        /// </summary>
        private static readonly DateTime FirstFit = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime FineTuning = new DateTime(2026, 3, 8, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Hands out the single process-wide library, cast to MemoryLibrary. The cast throws
        /// InvalidCastException if Instance already holds a library of another type.
        /// </summary>
        private static MemoryLibrary Library
        {
            get
            {
                // The library is one per process; every test starts from an empty store.
                var library = (MemoryLibrary)(OfficeSystemLibrary.Instance ?? new MemoryLibrary());
                // The store is emptied rather than replaced because the instance outlives each
                // test; without this, records left by earlier tests would show up as extra
                // sessions.
                library.Records.Clear();
                // As the hosts do on start: the module the program runs as.
                ManufacturerInfos.Instance.SetProFitManufacturerInfoByModuleID((int)ModuleIDEnum.ZenrovioFitting);
                return library;
            }
        }

        [Fact]
        public void SavedFittingSessionIsReadBackAsOneSession()
        {
            var library = Library;
            // The factory returns an interface; the cast gives access to ProductName and
            // SerialNumber, which the read-back check later relies on.
            var aid = (OfficeSystemHearingAid)library.ItemFactory.CreateHearingAid(Side.Left);
            aid.ProductName = "Aid";
            aid.SerialNumber = "SN-1";
            // Four items saved under one call, so all of them carry the same session timestamp.
            var session = new OfficeSystemFittingSession(new IOfficeSystemItem[]
            {
                aid, library.ItemFactory.CreateFitting(Side.Left), library.ItemFactory.CreateFitting(Side.Right),
                library.ItemFactory.CreateJournal(),
            });
            Assert.True(session.IsNew);

            // The timestamp passed to Save becomes the session's CreateDateUtc on read-back, and
            // the description becomes its UserDescription.
            session.Save("first fit", FirstFit);

            Assert.False(session.IsDirty);
            // Single proves all four records were grouped into one session.
            var read = Assert.Single(library.BuildSessionsCollection());
            Assert.Equal(FirstFit, read.CreateDateUtc);
            Assert.False(read.IsNew);
            Assert.Equal("first fit", read.UserDescription);
            Assert.NotNull(read.Fittings.Left);
            Assert.NotNull(read.Fittings.Right);
            // The serial number survives the trip through the stored record and back into a
            // hearing-aid item.
            Assert.Equal("SN-1", read.HearingAids.Left.SerialNumber);
        }

        [Fact]
        public void AStoredItemMarkedDirtyAndSavedBeforeItsDataIsReadKeepsItsData()
        {
            var library = Library;
            var aid = (OfficeSystemHearingAid)library.ItemFactory.CreateHearingAid(Side.Left);
            aid.SerialNumber = "SN-1";
            new OfficeSystemFittingSession(new IOfficeSystemItem[] { aid, library.ItemFactory.CreateFitting(Side.Left) }).Save("first fit", FirstFit);
            // The session is rebuilt from stored records; its aid has not had any property read
            // yet.
            var session = Assert.Single(library.BuildSessionsCollection());

            // Marks the aid for saving before anything has loaded its stored data. The final
            // read-back shows that saving in this state writes the stored serial number back, not
            // an empty item.
            session.HearingAids.Left.SetDirty();
            session.Save(null, FirstFit);

            Assert.Equal("SN-1", Assert.Single(library.BuildSessionsCollection()).HearingAids.Left.SerialNumber);
        }

        [Fact]
        public void DataCompressedAtAnyBZip2LevelOrEmptyReadsBack()
        {
            using var data = new MemoryStream(new byte[] { 1, 2, 3 });

            // Level 1 is the lowest bzip2 level; the three bytes must come back unchanged through
            // the stream extensions.
            Assert.Equal(new byte[] { 1, 2, 3 }, data.CompressBZip2(1).DecompressBZip2().ToArray());
            // The parameterless overload uses the default level; an empty stream compresses and
            // decompresses to an empty stream.
            Assert.Empty(new MemoryStream().CompressBZip2().DecompressBZip2().ToArray());
        }

        [Fact]
        public void SessionsAreGroupedByTimestampNewestFirstAndNeedAFitting()
        {
            var library = Library;
            // Three fittings under two timestamps: one session at FirstFit with the left fitting,
            // one at FineTuning with left and right.
            library.ItemFactory.CreateFitting(Side.Left).Save(FirstFit);
            library.ItemFactory.CreateFitting(Side.Left).Save(FineTuning);
            library.ItemFactory.CreateFitting(Side.Right).Save(FineTuning);
            // A session holding only a journal is not offered.
            library.ItemFactory.CreateJournal().Save(FineTuning.AddDays(1));

            // Three timestamps are in the store, but only two sessions come back: the journal-only
            // timestamp is left out.
            var sessions = library.BuildSessionsCollection();

            // The session list is ordered newest first, so FineTuning comes before FirstFit.
            Assert.Equal(new[] { FineTuning, FirstFit }, sessions.Select(s => s.CreateDateUtc));
            // The FineTuning session holds both of its fittings, left and right.
            Assert.Equal(2, sessions[0].Fittings.Count());
        }

        [Fact]
        public void SessionWithAnItemFromANewerVersionIsDroppedWhileUnknownSubtypesAreSkipped()
        {
            var library = Library;
            library.ItemFactory.CreateFitting(Side.Left).Save(FirstFit);
            library.ItemFactory.CreateFitting(Side.Left).Save(FineTuning);
            // Records are appended in save order, so the last one is the fitting saved at
            // FineTuning.
            var newer = library.Records.Last();
            // Keeps the record's subtype but gives it 9 as its second header value, which this
            // test treats as a version newer than the reader accepts.
            newer.DataHeader = new OfficeSystemItemDataHeader(newer.DataHeader.SubType, 9);
            // A bare fitting record from the store, outside the item factory, so its header can be
            // set by hand.
            var unknown = (MemoryRecord)library.CreateItem(ItemRecordType.Fitting);
            unknown.SessionTimestamp = FirstFit;
            // Subtype 200 is one the reader does not know.
            unknown.DataHeader = new OfficeSystemItemDataHeader(200, 1);
            // Save gives the record an Id and appends it to Records, placing it in the FirstFit
            // session next to the valid fitting.
            unknown.Save();

            // The FineTuning session is dropped as a whole because one of its items is too new.
            var session = Assert.Single(library.BuildSessionsCollection());

            Assert.Equal(FirstFit, session.CreateDateUtc);
            // The FirstFit session survives with only its valid fitting; the unknown-subtype
            // record is skipped rather than dropping the session.
            Assert.Single(session.Items);
        }

        [Fact]
        public void DeviceBlobKeepsTypeNameAndSerialAndRejectsOtherData()
        {
            // A device blob built from a type name and serial number, with 9 as its first
            // argument.
            byte[] blob = BlobProvider.GetDeviceBlob(9, new DevicePublicData { TypeName = "Aid", SerialNumber = "SN-1" });

            var data = BlobProvider.GetPublicDataFromDeviceBlob(blob);

            Assert.Equal(("Aid", "SN-1"), (data.TypeName, data.SerialNumber));
            // Four bytes not written by GetDeviceBlob read as null rather than throwing.
            Assert.Null(BlobProvider.GetPublicDataFromDeviceBlob(new byte[] { 9, 0, 200, 1 }));
            // A fitting blob of exactly 134 bytes has no private data and reads as null.
            Assert.Null(BlobProvider.CrackOpenFittingBlobToGetPrivateData(new byte[134]));
            // One byte past the first 134 is returned as the private data: 135 bytes in, { 7 }
            // out.
            Assert.Equal(new byte[] { 7 }, BlobProvider.CrackOpenFittingBlobToGetPrivateData(new byte[134].Append((byte)7).ToArray()));
        }

        [Fact]
        public void ComfortableAndUncomfortableLevelsAreReadForTheEarAskedAndUnmaskedStaysUnmasked()
        {
            // A zeroed buffer of the full session size, so every field not set below reads as
            // zero, including the masking fields.
            var bytes = new byte[TAudioSession.SessionSize];
            // Pinned so the address stays fixed while the structure is copied out of the buffer
            // and written back into it.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // PtrToStructure returns a separate managed copy, so the edits below reach the
                // bytes only through the StructureToPtr call that follows.
                var session = Marshal.PtrToStructure<TAudioSession>(handle.AddrOfPinnedObject());
                session.ToneMCLAudiogram[0].MeasCond.SignalOutput1 = TSignalOutput.soESTip;
                session.ToneMCLAudiogram[0].Curve[0] = new TTonePoint { Freq1 = 1000, Intensity1 = 700, Status = TPointStatus.psActive };
                session.ToneMCLAudiogram[1].MeasCond.SignalOutput1 = TSignalOutput.soPhones;
                session.ToneMCLAudiogram[1].Curve[0] = new TTonePoint { Freq1 = 1000, Intensity1 = 600, Status = TPointStatus.psActive };
                session.ToneUCLAudiogram[0].MeasCond.SignalOutput1 = TSignalOutput.soPhones;
                session.ToneUCLAudiogram[0].Curve[0] = new TTonePoint { Freq1 = 1000, Intensity1 = 900, Status = TPointStatus.psActive };
                // Writes the edited copy back into the buffer that is handed to the parser.
                Marshal.StructureToPtr(session, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                // Freed in finally so the pin is released even if marshalling throws.
                handle.Free();
            }
            var parser = new AudiogramParser();
            // SetBlob reports whether it accepted the blob for the given format.
            Assert.True(parser.SetBlob(OfficeSystemAudiogramFormat.HIMSA_FORMAT_200, bytes));

            // The right-ear comfortable level at 1000 Hz comes out as 60, from the phones curve
            // stored with 600; the ear-simulator-tip curve stored with 700 is not the one read.
            // Intensities are stored at ten times the score.
            var comfortable = parser.GetMCLCurve(AudiogramSide.sideRight)[1000];
            // The uncomfortable level is read the same way: a stored 900 gives 90.
            var uncomfortable = parser.GetUCLCurve(AudiogramSide.sideRight)[1000];

            // No masking was written into the zeroed buffer, so both points stay unmasked.
            Assert.Equal((60d, false, 90d, false), (comfortable.Score, comfortable.IsMasked, uncomfortable.Score, uncomfortable.IsMasked));
        }

        [Fact]
        public void AUserTheDatabaseFailsToAddIsNotReportedAdded()
        {
            // The fake answers the availability check with true and throws
            // PatientBaseDataException for every other call, so the add itself fails after the
            // name check passes.
            var provider = Answering<IPatientBaseDataProvider>.With((name, args) => name == "IsUsernameAvailable" ? true : throw new PatientBaseDataException(50000, name));

            // AddUser reports the failure as a result code instead of letting the exception
            // escape.
            var result = new PatientBaseUserManager(provider).AddUser(Guid.Empty, "jane", "secret1", "Jane", "Doe", PatientBaseRole.Technician, out _);

            Assert.Equal(UserManagerResult.ErrorSavingInformation, result);
        }

        [Fact]
        public void PatientDataIsEncryptedForTheCompanyThatHoldsTheKey()
        {
            // A freshly generated key tied to a random company id.
            var company = new EncryptionInfo { Id = Guid.NewGuid(), EncryptionKey = DataEncryptionService.GenerateEncryptionKey() };
            var service = new DataEncryptionService(company);

            // The plaintext carries leading and trailing spaces; read-back gives the trimmed text.
            byte[] stored = service.EncryptForStorage("  Jane Doe ");

            // Generated keys start with the size prefix "32"; the next test shows a prefix larger
            // than the bytes behind it being refused.
            Assert.StartsWith("32", company.EncryptionKey);
            Assert.Equal("Jane Doe", service.DecryptFromStorage(stored));
            // An empty string is stored as null, not as a ciphertext.
            Assert.Null(service.EncryptForStorage(string.Empty));
            // Null stored data decrypts to null.
            Assert.Null(service.DecryptFromStorage(null));
            // The salt comes from the company id: the same key under another company reads nothing.
            var other = new DataEncryptionService(new EncryptionInfo { Id = Guid.NewGuid(), EncryptionKey = company.EncryptionKey });
            // (a wrong key is refused by the padding check, or, once in about 256 times, reads other text)
            string readByOther = null;
            // A CryptographicException is caught and leaves readByOther null; either outcome must
            // differ from the original text.
            try { readByOther = other.DecryptFromStorage(stored); } catch (CryptographicException) { }
            Assert.NotEqual("Jane Doe", readByOther);
        }

        [Fact]
        public void KeyWhoseSizePrefixExceedsItsBytesIsRefused()
        {
            // The prefix "64" is followed by only 48 bytes.
            string key = "64" + Convert.ToBase64String(new byte[48]);

            // The constructor reads the key as soon as it is built, so the mismatch fails there
            // with IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => new DataEncryptionService(new EncryptionInfo { Id = Guid.NewGuid(), EncryptionKey = key }));
        }

        [Fact]
        public void ActionDataIsStoredBZip2CompressedAndEarlierZipArchivedDataStillReads()
        {
            // 300 bytes cycling through 0 to 6, base64-encoded, so the data is repetitive enough
            // to compress.
            string data = Convert.ToBase64String(Enumerable.Range(0, 300).Select(i => (byte)(i % 7)).ToArray());

            // CompressData takes base64 text and returns stored text in another form; InflateData
            // reverses it.
            string stored = DataUtilities.CompressData(data);

            Assert.NotEqual(data, stored);
            Assert.Equal(data, DataUtilities.InflateData(stored));
            // Whitespace-only input is stored as an empty string.
            Assert.Equal(string.Empty, DataUtilities.CompressData(" "));
            // Data written by an earlier version: a zip archive holding the entry ActionData.
            using (var zip = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposal
                // at the end of the using block writes out the archive, so ToArray below sees a
                // complete zip.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var entry = archive.CreateEntry("ActionData").Open())
                {
                    entry.Write(new byte[] { 1, 2, 3 });
                }
                // The entry's bytes come back base64-encoded, in the same form that CompressData
                // accepts.
                Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), DataUtilities.InflateData(Convert.ToBase64String(zip.ToArray())));
            }
            // Data in neither form is refused.
            var refused = Assert.Throws<Exception>(() => DataUtilities.InflateData(Convert.ToBase64String(new byte[] { 9, 9, 9 })));
            Assert.StartsWith("Could not inflate action data", refused.Message);
        }

        [Fact]
        public void PatientBaseActionSavedAsARecordIsReadBackWithItsData()
        {
            // Stands in for the database: SaveAction appends here.
            var records = new List<ActionData>();
            Guid patient = Guid.NewGuid();
            var user = new PatientBaseUser("jane") { FirstName = "Jane", LastName = "Doe" };
            // GetLaunchInfo supplies module id 42. SaveAction turns the action into an ActionData
            // and stores it through Store. get_CurrentUser is how DispatchProxy names the
            // CurrentUser property getter. Any other call throws, so Save may use only these.
            var api = Answering<IPatientBaseAPI>.With((name, args) => name switch
            {
                "GetLaunchInfo" => new PatientBaseLaunchInfo(42, new PatientBaseActionToken()),
                "SaveAction" => Store(records, ActionData.Create((IPatientBaseAction)args[0])),
                "get_CurrentUser" => user,
                _ => throw new NotSupportedException(name),
            });
            // Data-type code Fitting, format 3, format extension 1, all checked again on
            // read-back.
            var action = PatientBaseAction.CreateAction(api, patient, PatientBaseDataType.CreateDataType((short)ItemRecordType.Fitting, 3, 1));
            action.ActionGroup = FirstFit;
            action.Description = "first fit";
            action.SetPublicData(new byte[] { 1, 2 });
            action.SetPrivateData(new byte[] { 3 });

            // Save fills in the action's Id, module id and user initials from the fake's answers.
            action.Save();

            var record = Assert.Single(records);
            // The action's Id is the Guid that Store returned, ModuleId is the 42 from the launch
            // info, and UserInitials is the current user's first and last name joined by a space.
            Assert.Equal((record.Id, 42, "Jane Doe"), (action.Id, action.ModuleId, action.UserInitials));
            Assert.Equal(patient, record.ClientId);
            // Given a LastModifiedBy before being read back, as every ActionData handed to
            // CreateAction in these tests has one.
            record.LastModifiedBy = new LastModifiedBy { FirstName = "Jane", LastName = "Doe" };
            // The final true builds the action from a record that already carries its data. The
            // next test passes false to build one from a header whose data is fetched later.
            var read = PatientBaseAction.CreateAction(api, patient, record, true);
            Assert.Equal((FirstFit, "first fit", (short)ItemRecordType.Fitting, (short)3, (short)1, 42),
                (read.ActionGroup, read.Description, read.DataType.Code, read.DataType.Format, read.DataType.FormatExt, read.ModuleId));
            // Public and private blobs round-trip through the ActionData record's stored form.
            Assert.Equal(new byte[] { 1, 2 }, read.GetPublicData());
            Assert.Equal(new byte[] { 3 }, read.GetPrivateData());
        }

        [Fact]
        public void ActionHeaderFetchesItsDataOnceAndKeepsWhatIsSetMeanwhile()
        {
            int fetches = 0;
            IPatientBaseAction stored = null;
            // GetActionWithBlobData returns whatever stored holds when it is called, but only on
            // the first fetch; any later fetch throws, so a second fetch would fail the test.
            var api = Answering<IPatientBaseAPI>.With((name, args) => name == "GetActionWithBlobData" ? (fetches++ == 0 ? stored : throw new InvalidOperationException()) : throw new NotSupportedException(name));
            // A header with no public data, so reading the blobs has to fetch the full action.
            var header = new ActionData { Id = Guid.NewGuid(), PublicData = string.Empty, LastModifiedBy = new LastModifiedBy() };
            // The full action that the fetch returns: public data { 9 } and blank private data.
            stored = PatientBaseAction.CreateAction(api, Guid.Empty, new ActionData { PublicData = Convert.ToBase64String(new byte[] { 9 }), PrivateData = " ", LastModifiedBy = new LastModifiedBy() }, true);

            var action = PatientBaseAction.CreateAction(api, Guid.Empty, header, false);
            // Set before anything is fetched.
            action.SetPrivateData(new byte[] { 5 });

            // The first read triggers the fetch and takes the stored public data.
            Assert.Equal(new byte[] { 9 }, action.GetPublicData());
            // The fetch does not overwrite the private data set before it.
            Assert.Equal(new byte[] { 5 }, action.GetPrivateData());
            // Both reads were served by a single fetch.
            Assert.Equal(1, fetches);
            // Blank stored data reads as none.
            Assert.Null(stored.GetPrivateData());
            // A header whose data is gone leaves both blobs empty.
            stored = null;
            // The lambda reads stored at call time, so the fetch now returns null. Resetting the
            // counter lets that fetch run.
            fetches = 0;
            // A new action from the same header fetches, gets nothing and reports no public data.
            Assert.Null(PatientBaseAction.CreateAction(api, Guid.Empty, header, false).GetPublicData());
        }

        [Fact]
        public void PatientRowsBringTheirLinkedChildrenAndRowsWithoutChildrenFoundHaveNone()
        {
            var parent = new Client { Id = Guid.NewGuid(), LastName = "Doe", HasChildren = true };
            var child = new Client { Id = Guid.NewGuid(), ParentId = parent.Id, LastName = "Roe", HasChildren = true };
            var lookups = new List<Guid>();
            // Declared before the lambda so the lambda can build child patients with the same
            // fake.
            IPatientBaseAPI api = null;
            api = Answering<IPatientBaseAPI>.With((name, args) =>
            {
                // Every call records its first argument, the parent id being looked up.
                lookups.Add((Guid)args[0]);
                // Answers any call with the rows whose ParentId matches, wrapped as patients over
                // the same fake.
                return new[] { parent, child }.Where(c => c.ParentId == (Guid)args[0]).Select(c => PatientBasePatient.CreatePatient(api, c)).ToList();
            });

            var patient = PatientBasePatient.CreatePatient(api, parent);

            // Reading Children looks up the parent's id and finds the one linked row.
            var linked = Assert.Single(patient.Children);
            Assert.True(patient.HasChildren);
            Assert.False(patient.HasParent);
            Assert.Equal(("Roe", true), (linked.LastName, linked.HasParent));
            // Lookups ran for the parent and then for the child, whose row claims children, before
            // the child's HasChildren or Children were read.
            Assert.Equal(new[] { parent.Id, child.Id }, lookups);
            // The child row says it has children, but none are found for it.
            Assert.False(linked.HasChildren);
            Assert.Empty(linked.Children);
        }

        [Fact]
        public void CloudUserConflictRemovesTheAdminOnlyForTheAdminKindsAndKeepsANamedRename()
        {
            // Both admin conflict kinds must report RemoveAdmin.
            var removed = new[] { ConflictType.AdminMustBeResolvedByAnotherAdmin, ConflictType.SaaSAdminsCannotLogIn }
                .Select(kind => new UserConflictData(Guid.NewGuid()) { ConflictType = kind }.RemoveAdmin);
            Assert.All(removed, Assert.True);
            var rename = new UserConflictData(Guid.NewGuid()) { ConflictType = ConflictType.Rename, UserSource = UserSource.NewUser };
            // A rename of a new user does not remove the admin.
            Assert.False(rename.RemoveAdmin);

            rename.NewUsername = "front.desk";
            // An empty name is refused with ArgumentException and leaves the earlier name in
            // place.
            Assert.Throws<ArgumentException>(() => rename.NewUsername = string.Empty);
            Assert.Equal("front.desk", rename.NewUsername);
        }

        /// <summary>
        /// Plays the database's part in SaveAction: it gives the record a new Guid, keeps the
        /// record, and returns the Guid, which the saving action takes as its Id.
        /// </summary>
        private static Guid Store(List<ActionData> records, ActionData record)
        {
            record.Id = Guid.NewGuid();
            records.Add(record);
            return record.Id;
        }

        /// <summary>Answers every call on an interface through one function of the method name and arguments.</summary>
        public class Answering<T> : DispatchProxy where T : class
        {
            /// <summary>
            /// Set once by With, right after the proxy is created; Invoke calls it for every
            /// interface call.
            /// </summary>
            private Func<string, object[], object> _answer;

            public static T With(Func<string, object[], object> answer)
            {
                // DispatchProxy generates a type that implements T and derives from Answering<T>.
                // The cast through object is needed because T and Answering<T> are not related at
                // compile time.
                T proxy = Create<T, Answering<T>>();
                ((Answering<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            /// <summary>
            /// Property accessors arrive here as get_/set_ method names; the answer is returned as
            /// the call's result.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => _answer(targetMethod.Name, args);
        }

        /// <summary>An office-system store kept in memory, standing in for the office system's database.</summary>
        private sealed class MemoryLibrary : OfficeSystemLibrary
        {
            /// <summary>
            /// Public so tests can clear, inspect and edit records directly; the list order is save
            /// order.
            /// </summary>
            public List<MemoryRecord> Records { get; } = new List<MemoryRecord>();

            /// <summary>
            /// A new record joins Records only when it is first saved.
            /// </summary>
            public override IOfficeSystemItemRecord CreateItem(ItemRecordType type) => new MemoryRecord(this, type);

            /// <summary>
            /// Ids are boxed ints. The static Equals compares them by value, where == on object
            /// would compare references and never match.
            /// </summary>
            public override IOfficeSystemItemRecord FindItem(object id) => Records.FirstOrDefault(r => Equals(r.Id, id));

            /// <summary>
            /// Iterates over a copy, so a callback that saves or deletes records does not break the
            /// enumeration. Any stops at the first callback that returns true.
            /// </summary>
            protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback) => Records.ToList().Any(callback);

            /// <summary>
            /// The same iteration limited to one record type.
            /// </summary>
            protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType) =>
                Records.Where(r => r.Type == recordType).ToList().Any(callback);

            /// <summary>
            /// These operations are not backed by the memory store; any call fails the test with
            /// NotSupportedException.
            /// </summary>
            public override void SetUserInfo(System.Xml.XmlDocument preferences) => throw new NotSupportedException();
            public override void GetUserInfo(ref System.Xml.XmlDocument preferences) => throw new NotSupportedException();
            public override void GetLatestAudiogram(OfficeSystemAudiogram audiogram) => throw new NotSupportedException();
        }

        private sealed class MemoryRecord : IOfficeSystemItemRecord
        {
            /// <summary>
            /// Save and Delete add the record to, and remove it from, this library's list.
            /// </summary>
            private readonly MemoryLibrary _library;

            public MemoryRecord(MemoryLibrary library, ItemRecordType type)
            {
                _library = library;
                Type = type;
            }

            /// <summary>
            /// Null until the first Save; the test reading new records relies on that.
            /// </summary>
            public object Id { get; private set; }
            public ItemRecordType Type { get; }
            public DateTime SessionTimestamp { get; set; }
            public DateTime CreateDate { get; private set; }
            public DateTime LastModifiedDate { get; private set; }
            /// <summary>
            /// Every record reports the same initials.
            /// </summary>
            public string UserInitials => "T";
            public string Description { get; set; }
            public short DataTypeFormat { get; set; }
            public OfficeSystemItemDataHeader DataHeader { get; set; }
            public byte[] PublicData { get; set; }
            public byte[] PrivateData { get; set; }

            /// <summary>
            /// Returns the manufacturer info that the Library getter selects.
            /// </summary>
            public IManufacturerInfo GetManufacturerInfo() => ManufacturerInfos.Instance.ProFitManufacturerInfo;
            public void SetFastView(byte[] fastViewData) { }

            /// <summary>
            /// Every save refreshes LastModifiedDate; only the first one also assigns an Id and a
            /// CreateDate and adds the record to the store.
            /// </summary>
            public void Save()
            {
                LastModifiedDate = DateTime.UtcNow;
                if (Id == null)
                {
                    // Ids count from 1 in store order: in an empty store the first saved record
                    // gets 1 and the next gets 2.
                    Id = _library.Records.Count + 1;
                    CreateDate = LastModifiedDate;
                    _library.Records.Add(this);
                }
            }

            /// <summary>
            /// Removes the record from the store but keeps its Id.
            /// </summary>
            public void Delete() => _library.Records.Remove(this);
            public void Dispose() { }
        }
    }
}
