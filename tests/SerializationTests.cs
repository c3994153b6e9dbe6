/*
 * Round-trips values through the serialization strategies, the encryption wrappers and the
 * parameter serializers, and checks that malformed or mismatched input is refused. Write and Read
 * wrap every serializer call in a MemoryStream. Strategy maps each theory's string argument to one
 * of three strategies, so a single test body runs once per format. The Options classes form a
 * version chain from 1 to 3, in which each upgradable version builds the next; they feed the
 * upgrade, refusal and duplicate-version tests. ToneParameters carries the associations that the
 * compiled and reflection parameter factories both read.
 */
using System.Security.Cryptography;
using System.Text;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.Common.Serialization.Parameters.Reflection;
using PRINOZO.VirtualFitting.Features.PresetLinking.Implementation;
using Xunit;

namespace ProFit.Tests.Serialization
{
    /// <summary>
    /// Parts 081 and 137: the serializers the program hands its features and services (protobuf, JSON,
    /// XML through YAXLib), the version upgrade of stored entities, the encrypted form of data files,
    /// and the parameter serializers a firmware control carries.
    /// </summary>
    public class SerializationTests
    {
        /// <summary>
        /// Any name other than "xml" or "json", including "gpb", selects the protobuf strategy.
        /// </summary>
        private static ISerializationStrategy Strategy(string name) => name switch
        {
            "xml" => XmlSerializationStrategy.Common,
            "json" => JsonSerializationStrategy.Common,
            _ => GpbSerializationStrategy.Common
        };

        /// <summary>
        /// The bytes are copied out with ToArray before the stream is disposed, so the result stays
        /// usable.
        /// </summary>
        private static byte[] Write<T>(ISerializer<T> serializer, T value)
        {
            using var stream = new MemoryStream();
            serializer.Serialize(value, stream);
            return stream.ToArray();
        }

        /// <summary>
        /// The stream starts at the first byte, and it is disposed once the value has been
        /// returned.
        /// </summary>
        private static T Read<T>(ISerializer<T> serializer, byte[] bytes)
        {
            using var stream = new MemoryStream(bytes);
            return serializer.Deserialize(stream);
        }

        // Stored sessions: a feature stores its state through whichever strategy the session uses, as
        // PresetLinkingFeature.Serialize does, and reads the same state back.
        [Theory]
        [InlineData("xml")]
        [InlineData("json")]
        [InlineData("gpb")]
        public void Feature_state_round_trips_through_each_serialization_strategy(string strategy)
        {
            // Assert.Equal below only holds if the entity compares by value, including the false
            // entry under key 2.
            var entity = new PresetLinkingFeatureEntityV1 { IsOneWayPresetLinkingActive = true, LinkedPresets = new Dictionary<int, bool> { [0] = true, [2] = false } };
            // Only the entity's own type is supported, so no version upgrade is involved.
            var serializer = Strategy(strategy).GetSerializer<PresetLinkingFeatureEntityV1>(new[] { typeof(PresetLinkingFeatureEntityV1) });

            Assert.Equal(entity, Read(serializer, Write(serializer, entity)));
        }

        // Stored sessions: a session stored as JSON without a data log (a null nested document) loads back.
        [Fact]
        public void Session_without_a_nested_document_loads_back_from_json()
        {
            var serializer = JsonSerializationStrategy.Common.GetSerializer<FittingSessionEntityV3>(new[] { typeof(FittingSessionEntityV3) });

            // DataLog is left unset, so it is written as null and must read back as null. Only the
            // Gain fragment of the embedded JSON string is checked.
            var read = Read(serializer, Write(serializer, new FittingSessionEntityV3 { VirtualHearingAid = "{\"Gain\": 1}" }));

            Assert.Null(read.DataLog);
            Assert.Contains("\"Gain\": 1", read.VirtualHearingAid);
        }

        // Data logs: the end date that a log's XML form stores reads back to the millisecond and as UTC; the
        // general form older logs hold still reads.
        [Fact]
        public void Invariant_culture_date_reads_back_to_the_millisecond_and_kind()
        {
            var serializer = new InvariantCultureDateSerializer();
            // The 250 milliseconds and the Utc kind make the check strict: a format that dropped
            // either one fails one of the two asserts.
            var end = new DateTime(2024, 3, 5, 14, 30, 15, 250, DateTimeKind.Utc);
            var read = serializer.DeserializeFromValue(serializer.SerializeToValue(end, null), null);

            Assert.Equal(end, read);
            Assert.Equal(DateTimeKind.Utc, read.Kind);
            // This general form must parse as month/day, giving March 5. DateTime equality
            // compares ticks only, so Kind plays no part in this assert.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 15), serializer.DeserializeFromValue("03/05/2024 14:30:15", null));
        }

        [Fact]
        public void Xml_strategy_reports_the_version_an_entity_was_stored_with()
        {
            // The cast succeeds because the XML strategy's serializer also reports versions.
            // GetVersion reads the version back from the written bytes.
            var serializer = (IVersionReportingSerializer<PresetLinkingFeatureEntityV1>)XmlSerializationStrategy.Common.GetSerializer<PresetLinkingFeatureEntityV1>(new[] { typeof(PresetLinkingFeatureEntityV1) });
            var bytes = Write(serializer, new PresetLinkingFeatureEntityV1 { LinkedPresets = new Dictionary<int, bool> { [3] = true } });

            Assert.Equal(new Version(1, 0), serializer.GetVersion(new MemoryStream(bytes)));
        }

        // Stored sessions: an entity stored by an older version is read and upgraded step by step to the newest.
        [Theory]
        [InlineData("xml")]
        [InlineData("json")]
        [InlineData("gpb")]
        public void Entity_stored_as_an_older_version_is_upgraded_to_the_newest(string strategy)
        {
            // The types are listed out of version order (3, 1, 2), yet the upgrade still runs 1,
            // 2, 3.
            var supportedTypes = new[] { typeof(OptionsV3), typeof(OptionsV1), typeof(OptionsV2) };
            var oldSerializer = Strategy(strategy).GetSerializer<OptionsV1>(supportedTypes);
            var newSerializer = Strategy(strategy).GetSerializer<OptionsV3>(supportedTypes);

            // The value is written as version 1 with Gain 7. Reading it as OptionsV3 goes through
            // OptionsV1.GetNextVersionEntity, giving OptionsV2 with GainInDecibels 7, and then
            // through OptionsV2's, giving OptionsV3 with 7 and the note "upgraded from 2".
            var upgraded = Read(newSerializer, Write(oldSerializer, new OptionsV1 { Gain = 7 }));

            Assert.Equal(7, upgraded.GainInDecibels);
            Assert.Equal("upgraded from 2", upgraded.Note);
        }

        [Fact]
        public void A_stored_version_this_build_does_not_know_is_refused()
        {
            var newer = XmlSerializationStrategy.Common.GetSerializer<OptionsV3>(new[] { typeof(OptionsV3) });
            var older = XmlSerializationStrategy.Common.GetSerializer<OptionsV2>(new[] { typeof(OptionsV2) });

            // The bytes carry version 3 while the reader supports only version 2. The chain has no
            // step down, so reading throws.
            Assert.Throws<InvalidDataException>(() => Read(older, Write(newer, new OptionsV3())));
        }

        /// <summary>
        /// The cases are: a root not named VersionedEntity; two entities inside the wrapper; JSON
        /// without a Version; and JSON whose entity is OptionsV2 while only OptionsV1 is supported.
        /// </summary>
        [Theory]
        [InlineData("xml", "<Other Version=\"1.0\"><OptionsV1 /></Other>")]
        [InlineData("xml", "<VersionedEntity Version=\"1.0\"><OptionsV1 /><OptionsV1 /></VersionedEntity>")]
        [InlineData("json", "{ \"OptionsV1\": { \"Gain\": 1 } }")]
        [InlineData("json", "{ \"Version\": \"1.0\", \"OptionsV2\": { } }")]
        public void A_serialization_without_its_version_wrapper_is_refused(string strategy, string text)
        {
            var serializer = Strategy(strategy).GetSerializer<OptionsV1>(new[] { typeof(OptionsV1) });

            Assert.Throws<InvalidDataException>(() => Read(serializer, Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void Supported_types_must_carry_distinct_versions()
        {
            // Two types that both carry version 1 are refused. So is object, which carries no
            // SerializableEntityVersion at all.
            Assert.Throws<ArgumentException>(() => XmlSerializationStrategy.Common.GetSerializer<OptionsV1>(new[] { typeof(OptionsV1), typeof(OptionsV1Again) }));
            Assert.Throws<ArgumentException>(() => JsonSerializationStrategy.Common.GetSerializer<object>(new[] { typeof(object) }));
        }

        // Firmware update and the data files: the firmware image description is read through
        // new YaxSerializer<T>().WithEncryption(), and is unreadable without the key.
        [Fact]
        public void Encrypted_serializer_round_trips_and_hides_the_content()
        {
            // WithEncryption wraps the YAX serializer. Calling it again on the wrapper returns the
            // same instance instead of encrypting twice.
            var serializer = new YaxSerializer<PresetLinkingFeatureEntityV1>().WithEncryption();
            var entity = new PresetLinkingFeatureEntityV1 { LinkedPresets = new Dictionary<int, bool> { [1] = true } };

            var bytes = Write(serializer, entity);

            Assert.DoesNotContain("IsPresetLinked", Encoding.UTF8.GetString(bytes));
            Assert.Equal(entity, Read(serializer, bytes));
            Assert.Same(serializer, serializer.WithEncryption());
        }

        [Theory]
        [InlineData(EncryptionType.Aes256)]
        [InlineData(EncryptionType.AesWithCbc256)]
        public void Encrypted_data_needs_the_password_it_was_written_with(EncryptionType encryptionType)
        {
            // This serializer writes with the password "right". The second reader below uses
            // "wrong" and passes no encryption type, and its decryption throws
            // CryptographicException.
            var serializer = new EncryptedSerializer<PresetLinkingFeatureEntityV1>(new YaxSerializer<PresetLinkingFeatureEntityV1>(), "right", encryptionType);
            // An empty dictionary has to survive the encrypted round trip as well.
            var entity = new PresetLinkingFeatureEntityV1 { IsOneWayPresetLinkingActive = true, LinkedPresets = new Dictionary<int, bool>() };
            var bytes = Write(serializer, entity);

            Assert.Equal(entity, Read(serializer, bytes));
            Assert.Throws<CryptographicException>(() => Read(new EncryptedSerializer<PresetLinkingFeatureEntityV1>(new YaxSerializer<PresetLinkingFeatureEntityV1>(), "wrong"), bytes));
        }

        // A data file may lie beside its encrypted form or replace it: decrypting passes plain data through.
        [Fact]
        public void Plain_data_passes_through_decryption_unchanged()
        {
            var plain = Encoding.UTF8.GetBytes("<manifest version=\"1.2.3\" />");

            // Decrypt returns plain bytes as they are and undoes Encrypt, so callers may pass
            // either form.
            Assert.Equal(plain, DataEncryptor.Decrypt(plain));
            Assert.Equal(plain, DataEncryptor.Decrypt(DataEncryptor.Encrypt(plain, EncryptionType.Aes256)));
        }

        [Fact]
        public void Version_of_an_encrypted_serialization_is_read_through_the_encryption()
        {
            // The encryption wrapper keeps version reporting, and the version is read through it,
            // giving 2.0 for OptionsV2.
            var serializer = ((IVersionReportingSerializer<OptionsV2>)XmlSerializationStrategy.Common.GetSerializer<OptionsV2>(new[] { typeof(OptionsV2) })).WithEncryption();

            Assert.Equal(new Version(2, 0), serializer.GetVersion(new MemoryStream(Write(serializer, new OptionsV2()))));
        }

        // Parameter access: a firmware control's parameter serializer turns a parameter set into device parameter
        // values and back, by the members' parameter associations.
        [Theory]
        [InlineData("compiled")]
        [InlineData("reflection")]
        public void Parameter_set_round_trips_through_device_parameter_values(string factoryKind)
        {
            // Both factories run the same body, so the compiled and reflection paths must produce
            // the same values.
            ParameterSerializerFactory factory = factoryKind == "compiled" ? CompiledParameterSerializerFactory.Common : new ReflectionParameterSerializerFactory();
            var serializer = factory.ParameterSerializerFor<ToneParameters>();
            var tone = new ToneParameters { Frequency = 1000, Levels = new[] { 1.5, 2.5 }, Enabled = true };

            var values = serializer.GetParameterValues(tone);
            var read = factory.DeserializeFromParameters<ToneParameters>(values);

            // Frequency's two-part association becomes the key ("Tone", "Frequency"), which is
            // found here by its Name.
            Assert.Equal(new ParameterIdentifier("Tone", "Frequency"), Assert.Single(values.Keys, k => k.Name == "Frequency"));
            Assert.Equal(new[] { 1.5, 2.5 }, read.Levels);
            Assert.Equal((1000, true), (read.Frequency, read.Enabled));
            // Enabled is the only association marked Required = false, so it alone is optional.
            // Frequency and ToneLevels make up the two required associations.
            Assert.Equal(new[] { "Enabled" }, serializer.OptionalParameterAssociations(tone).Select(p => p.Name));
            Assert.Equal(2, serializer.RequiredParameterAssociations(tone).Count());
        }

        [Theory]
        [InlineData("compiled")]
        [InlineData("reflection")]
        public void Parameter_set_with_an_unset_collection_round_trips(string factoryKind)
        {
            ParameterSerializerFactory factory = factoryKind == "compiled" ? CompiledParameterSerializerFactory.Common : new ReflectionParameterSerializerFactory();

            var read = factory.DeserializeFromParameters<ToneParameters>(factory.ParameterSerializerFor<ToneParameters>().GetParameterValues(new ToneParameters { Frequency = 1000 }));

            // An unset Levels reads back as null, not as an empty array.
            Assert.Equal((1000, null), (read.Frequency, read.Levels));
        }

        [Fact]
        public void Parameter_values_of_the_wrong_type_are_refused()
        {
            var values = new Dictionary<ParameterIdentifier, object> { [new ParameterIdentifier("Tone", "Frequency")] = "loud" };

            // A string stored under the int Frequency key fails with InvalidOperationException.
            // Handing the dynamic serializer an object that is not a ToneParameters fails with
            // ArgumentException.
            Assert.Throws<InvalidOperationException>(() => CompiledParameterSerializerFactory.Common.DeserializeFromParameters<ToneParameters>(values));
            Assert.Throws<ArgumentException>(() => CompiledParameterSerializerFactory.Common.DynamicParameterSerializerFor(typeof(ToneParameters)).GetParameterValues("not a tone"));
        }

        /// <summary>
        /// Frequency is a field while Levels and Enabled are properties, so both member kinds are
        /// exercised.
        /// </summary>
        public class ToneParameters
        {
            [ParameterAssociation("Tone", "Frequency")]
            public int Frequency;

            [ParameterAssociation("ToneLevels")]
            public double[] Levels { get; set; }

            [ParameterAssociation("Enabled", Required = false)]
            public bool Enabled { get; set; }
        }

        /// <summary>
        /// Version 1 of the chain. The ProtoMember numbers are the protobuf field tags, and
        /// GetNextVersionEntity carries Gain into version 2's GainInDecibels.
        /// </summary>
        [SerializableEntityVersion(1)]
        [ProtoBuf.ProtoContract]
        public class OptionsV1 : IUpgradableEntity
        {
            [ProtoBuf.ProtoMember(1)]
            public int Gain { get; set; }

            public object GetNextVersionEntity() => new OptionsV2 { GainInDecibels = Gain };
        }

        /// <summary>
        /// This type shares version 1 with OptionsV1, so listing both makes GetSerializer throw.
        /// </summary>
        [SerializableEntityVersion(1)]
        public class OptionsV1Again
        {
        }

        [SerializableEntityVersion(2)]
        [ProtoBuf.ProtoContract]
        public class OptionsV2 : IUpgradableEntity
        {
            [ProtoBuf.ProtoMember(1)]
            public int GainInDecibels { get; set; }

            /// <summary>
            /// This is the last upgrade step, and it sets Note, which the upgrade test checks.
            /// </summary>
            public object GetNextVersionEntity() => new OptionsV3 { GainInDecibels = GainInDecibels, Note = "upgraded from 2" };
        }

        /// <summary>
        /// The newest version does not implement IUpgradableEntity, so the upgrade chain ends here.
        /// </summary>
        [SerializableEntityVersion(3)]
        [ProtoBuf.ProtoContract]
        public class OptionsV3
        {
            [ProtoBuf.ProtoMember(1)]
            public int GainInDecibels { get; set; }

            [ProtoBuf.ProtoMember(2)]
            public string Note { get; set; }
        }
    }
}
