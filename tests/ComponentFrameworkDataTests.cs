/*
 * Exercises the common data types: translators that move values between acoustic and digital
 * frames, instrument value collections with their stored and merged forms, spectrum resampling,
 * parameter id parsing, equality and hashing, data path search, byte-order words and CROS codes. A
 * small offset translator gives every conversion a result that can be checked by hand.
 * EveryStoredKind supplies one value of each stored kind, which every serialization strategy
 * writes and AssertSameValues compares on read. Each test builds its own values, and the data path
 * test creates and removes its own temporary directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.Services.DataLog.Implementation.PresetData;
using Xunit;

namespace ProFit.Tests.ComponentFrameworkData
{
    /// <summary>
    /// Part 082, the common data types: acoustic/digital value pairs and their translators,
    /// instrument values and their stored form, spectra, parameter identifiers, data paths,
    /// endianness-aware words and the CROS codes.
    /// </summary>
    public class ComponentFrameworkDataTests
    {
        /// <summary>A translator whose acoustic value is the digital value plus an offset.</summary>
        private sealed class OffsetTranslator : AcousticParameterTranslator<double>
        {
            private readonly double _offset;

            /// <summary>
            /// The acoustic value is the digital value plus the offset: with offset 10, digital 60
            /// is acoustic 70, and converting back subtracts 10.
            /// </summary>
            public OffsetTranslator(string name, double offset) : base(new ParameterIdentifier(name)) => _offset = offset;

            public override double ConvertDigitalToAcoustic(double digitalValue) => digitalValue + _offset;

            public override double ConvertAcousticToDigital(double acousticValue) => acousticValue - _offset;
        }

        /// <summary>
        /// One translator per element, with offsets 40 and 50, so this collection accepts only
        /// two-element values.
        /// </summary>
        private static FixedAcousticParameterCollectionTranslator<double> Kneepoints() =>
            new FixedAcousticParameterCollectionTranslator<double>(new[] { new OffsetTranslator("Tk", 40), new OffsetTranslator("Tk", 50) });

        // Job: modeled (acoustic) values become the digital values written to the device.
        [Fact]
        public void ModeledValuesBecomeDigitalAndAnchoredValuesThroughTheirTranslators()
        {
            // Gain is built from acoustic 70, so its digital value is 70 - 10 = 60. The kneepoints
            // are built from digital 5 and 6, anchored on Acoustic, which gives acoustic 5 + 40 =
            // 45 and 6 + 50 = 56. Mode is a plain value that passes through both conversions
            // unchanged.
            var modeled = new ModeledInstrumentValues
            {
                ["Gain"] = new OffsetTranslator("Gain", 10).CreatePairFromAcousticValue(70.0),
                ["Ctx.Tk"] = Kneepoints().CreatePairFromDigitalValue(new[] { 5.0, 6.0 }, AnchoredAcousticProperty.Acoustic),
                ["Mode"] = 3,
            };

            var digital = modeled.ToDigitalValues();
            Assert.Equal(60.0, digital["Gain"]);
            Assert.Equal(new[] { 5.0, 6.0 }, (IEnumerable<double>)digital["Ctx.Tk"]);
            Assert.Equal(3, digital["Mode"]);

            // ToAnchoredValues takes each pair's anchored side, which is acoustic for both pairs
            // here.
            var anchored = modeled.ToAnchoredValues();
            Assert.Equal(70.0, anchored["Gain"]);
            Assert.Equal(new[] { 45.0, 56.0 }, (IEnumerable<double>)anchored["Ctx.Tk"]);

            // The read-only copy still yields the kneepoints' digital values.
            var readOnly = modeled.ToReadOnlyModeledInstrumentValues().ToDigitalValues();
            Assert.Equal(new[] { 5.0, 6.0 }, (IEnumerable<double>)readOnly["Ctx.Tk"]);
        }

        [Fact]
        public void APairKeepsItsAnchorAndConvertsWritesOfTheOtherFrame()
        {
            // Digital 50 is the anchor, and the acoustic value is 60.
            var pair = (AcousticValuePair<double>)new OffsetTranslator("Gain", 10).CreatePairFromDigitalValue(50.0, AnchoredAcousticProperty.Digital);
            var changes = 0;
            pair.Changed += (sender, args) => changes++;

            // Writing acoustic 65 converts it to the anchored digital 55. The second, identical
            // write changes nothing and raises no Changed event, so changes stays at 1.
            pair.AcousticValue = 65.0;
            pair.AcousticValue = 65.0;

            Assert.Equal(55.0, pair.DigitalValue);
            Assert.Equal(1, changes);
            Assert.Equal(new ReadOnlyAcousticValuePair<double>(AnchoredAcousticProperty.Digital, 55.0, 65.0), pair.ToReadOnly());
            // The anchor is fixed once the pair exists; setting it throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => pair.AnchoredProperty = AnchoredAcousticProperty.Acoustic);
        }

        [Fact]
        public void ACollectionTranslatorRejectsValuesOfAnotherLength()
        {
            var kneepoints = Kneepoints();

            // Three or one elements against two translators throw InvalidOperationException, and a
            // scalar throws ArgumentException.
            Assert.Throws<InvalidOperationException>(() => kneepoints.CreatePairFromDigitalValue(new[] { 1.0, 2.0, 3.0 }));
            Assert.Throws<InvalidOperationException>(() => kneepoints.CreatePairFromAcousticValue(new[] { 1.0 }));
            Assert.Throws<ArgumentException>(() => kneepoints.CreatePairFromDigitalValue(1.0));
        }

        /// <summary>
        /// One value of each kind the stored form carries: scalar, preset, element, text, array,
        /// tone, multi-tone, timestamp with offset, byte-order words and an enum.
        /// </summary>
        private static DigitalInstrumentValues EveryStoredKind() => new DigitalInstrumentValues
        {
            ["Ctx.Gain"] = 12,
            ["Volume[1]"] = -3.5,
            ["Ctx.Flags.2"] = true,
            ["Name"] = "left aid",
            ["Ctx.Table"] = new[] { 1, 2, 3 },
            ["Tone"] = new Tone(1000, 62.5),
            ["Beeps"] = new MultiTone(new[] { 500d, 2000d }, 70, 1, new[] { 0, 1 }),
            ["Stamp"] = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2)),
            ["Words"] = new EndiannessAwareByteArray(new byte[] { 1, 2, 3, 4 }, 2, Endianness.BigEndian),
            ["Cros"] = CrosDeviceType.Receiver,
        };

        private static void AssertSameValues(DigitalInstrumentValues read)
        {
            var written = EveryStoredKind();
            // The CROS value reads back as its int code, so the expected copy holds the int before
            // comparing.
            written["Cros"] = (int)CrosDeviceType.Receiver;
            // Keys are compared as sorted text, so the order in which they are read back does not
            // matter.
            Assert.Equal(written.Keys.OrderBy(k => k.ToString()), read.Keys.OrderBy(k => k.ToString()));
            foreach (var key in written.Keys)
            {
                Assert.Equal(written[key], read[key]);
            }
        }

        // Job: instrument values are stored and read back as they were, through each of the
        // program's serialization strategies (protobuf, JSON with InstrumentValuesJsonConverter, YAX XML).
        [Fact]
        public void InstrumentValuesSurviveEachSerializationStrategy()
        {
            foreach (var strategy in new[] { GpbSerializationStrategy.Common, JsonSerializationStrategy.Common, XmlSerializationStrategy.Common })
            {
                // Each strategy writes the preset entity with the values inside it and reads it
                // back from the same stream.
                var serializer = strategy.GetSerializer<DataLogServicePresetEntityV1>(new[] { typeof(DataLogServicePresetEntityV1) });
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(new DataLogServicePresetEntityV1 { IsDataSimulated = true, ParameterValues = EveryStoredKind() }, stream);
                    // Rewinds so that Deserialize reads from the start of what was just written.
                    stream.Position = 0;
                    var read = serializer.Deserialize(stream);
                    Assert.True(read.IsDataSimulated);
                    AssertSameValues(read.ParameterValues);
                }
            }
        }

        [Fact]
        public void StoredValuesThatCannotBeReadNameTheirParameter()
        {
            var target = new DigitalInstrumentValues();
            var converter = InstrumentValuesConverter.Common;

            // An int that does not parse throws InvalidDataException whose message names the
            // parameter.
            var bad = Assert.Throws<InvalidDataException>(() => converter.ConvertParameterValueEntitiesToInstrumentValues(
                new[] { new ParameterValueEntity { Parameter = "Ctx.Gain", Value = "loud", Type = "int" } }, target));
            Assert.Contains("Ctx.Gain", bad.Message);
            // An unknown type name is refused on read, and a decimal value on write, both with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => converter.ConvertParameterValueEntitiesToInstrumentValues(
                new[] { new ParameterValueEntity { Parameter = "Gain", Value = "1", Type = "decimal" } }, target));
            Assert.Throws<ArgumentException>(() => converter.ConvertInstrumentValuesToParameterValueEntities(
                new DigitalInstrumentValues { ["Gain"] = 1m }));
            Assert.Equal(new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.FromHours(1)),
                new DateTimeOffsetParameterValueSerializer().Deserialize("01/02/2024 03:04:05 +01:00 +01:00", "dateTimeOffset"));
        }

        // A list of texts holding commas and backslashes is stored and read back element for element.
        [Fact]
        public void AListOfTextsWithCommasSurvivesItsStoredForm()
        {
            var names = new List<string> { "left, front", @"C:\", "plain" };

            Assert.Equal(names, (IEnumerable<string>)new DigitalInstrumentValues { ["Names"] = names }.Clone()["Names"]);
        }

        [Fact]
        public void MergingWholeAndElementValuesKeepsOneFormPerParameter()
        {
            var values = new DigitalInstrumentValues { ["Ctx.Table"] = new List<int> { 1, 2, 3 }, ["Ctx.Other.0"] = 4, ["Ctx.Scalar"] = 7 };

            // An element merged into a whole table updates that element in place, giving 1, 9, 3.
            // A whole Other replaces the lone element Other.0, so that element key disappears.
            values.AddRange(new DigitalInstrumentValues { ["Ctx.Table.1"] = 9, ["Ctx.Other"] = new[] { 5, 6 } });

            Assert.Equal(new[] { 1, 9, 3 }, (IEnumerable<int>)values["Ctx.Table"]);
            Assert.False(values.ContainsKey("Ctx.Other.0"));
            // The whole value still answers element lookups: Other.1 gives 6.
            Assert.Equal(6, values.Intersect(new ParameterIdentifier[] { "Ctx.Other.1" })["Ctx.Other.1"]);
            // An element of a parameter held as a scalar cannot be merged and throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => values.AddRange(new DigitalInstrumentValues { ["Ctx.Scalar.0"] = 1 }));
        }

        // Job: a spectrum is adapted to other frequencies (interpolation inside, extrapolation outside).
        [Fact]
        public void SpectrumAdaptsToOtherFrequencies()
        {
            // Levels 40, 20, 10 at 500, 1000, 2000. At 1250, a quarter of the way from 1000 to
            // 2000, linear interpolation gives 20 - 10 / 4 = 17.5.
            var falling = new Spectrum(new[] { 40.0, 20.0, 10.0 }, new SpectrumDefinition(new[] { 500, 1000, 2000 }));
            var wider = new SpectrumDefinition(new[] { 250, 1250, 4000 });

            // With no extrapolation method, frequencies outside the range take the nearest edge:
            // 250 gets 40 and 4000 gets 10.
            Assert.Equal(new[] { 40.0, 17.5, 10.0 }, falling.AdaptWithInterpolation(wider, InterpolationAlgorithm.Linear).Levels);
            // With the line fit, 4000 goes below the last band to -10 while 250 stays at 40.
            Assert.Equal(new[] { 40.0, 17.5, -10.0 },
                falling.AdaptWithInterpolation(wider, InterpolationAlgorithm.Linear, ExtrapolationMethod.LineFitWithMaximumLimit).Levels);
            // the technical toolbox's maximum target: outside the range, the mean of the two outermost bands
            Assert.Equal(new[] { 30.0, 17.5, 15.0 },
                falling.AdaptWithInterpolation(wider, InterpolationAlgorithm.Linear, ExtrapolationMethod.AverageOfLastTwo).Levels);
            // The adapt calls gave 17.5 at 1250, which is linear in frequency. This lookup gives
            // 15 at 1414, about halfway between 1000 and 2000 in octaves, so it matches
            // interpolation on a log frequency scale. Akima is not offered for a single frequency.
            Assert.Equal(15.0, falling.InterpolateForFrequency(1414).Level, 2);
            Assert.Throws<NotSupportedException>(() => falling.InterpolateForFrequency(1414, InterpolationAlgorithm.AkimaSpline));
        }

        // The frequency-translation bandwidth data is resampled with the Akima spline and quadratic extrapolation.
        [Fact]
        public void AkimaResamplingExtrapolatesAlongTheOutermostParabola()
        {
            // Each level is (frequency / 1000) squared.
            var squares = new Spectrum(new[] { 1.0, 4.0, 9.0, 16.0, 25.0 }, new SpectrumDefinition(new[] { 1000, 2000, 3000, 4000, 5000 }));
            var wider = new SpectrumDefinition(new[] { 500, 2000, 6000 });

            var levels = squares.AdaptWithInterpolation(wider, InterpolationAlgorithm.AkimaSpline, ExtrapolationMethod.Quadratic).Levels;

            // Quadratic extrapolation follows that parabola: 500 gives 0.5² = 0.25 and 6000 gives
            // 6² = 36, while 2000 is a grid point and stays 4.
            Assert.Equal(0.25, levels[0], 6);
            Assert.Equal(4.0, levels[1], 6);
            Assert.Equal(36.0, levels[2], 6);
        }

        [Fact]
        public void ParameterIdentifiersParseAndPrintEveryForm()
        {
            foreach (var text in new[] { "Gain", "Gain[2]", "Ctx.Gain", "Ctx.Gain.3" })
            {
                // Parse and ToString round-trip all four forms: name, name with preset,
                // context-qualified name, and context with element index.
                Assert.Equal(text, ParameterIdentifier.Parse(text).ToString());
            }

            Assert.Equal(2, ParameterIdentifier.Parse("Gain[2]").Preset);
            Assert.Equal(3, ParameterIdentifier.Parse("Ctx.Gain.3").Element);
            // Parsing and comparison ignore case.
            Assert.Equal(ParameterIdentifier.Parse("ctx.GAIN"), new ParameterIdentifier("Ctx", "Gain"));
            // A non-numeric element and a fourth part are both refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ParameterIdentifier.Parse("Ctx.Gain.x"));
            Assert.Throws<InvalidOperationException>(() => ParameterIdentifier.Parse("A.B.C.D"));
        }

        // Values that compare equal must hash alike, or a set or dictionary keeps both.
        [Fact]
        public void ValuesThatCompareEqualHashAlike()
        {
            // An address made from 1UL equals one made from the single byte 1.
            Assert.Single(new HashSet<DeviceAddress> { new DeviceAddress(1UL), new DeviceAddress(new byte[] { 1 }) });
            // Read-only pairs with the same values but different anchors count as one.
            Assert.Single(new HashSet<ReadOnlyAcousticValuePair<double>>
            {
                new ReadOnlyAcousticValuePair<double>(AnchoredAcousticProperty.Digital, 50.0, 60.0),
                new ReadOnlyAcousticValuePair<double>(AnchoredAcousticProperty.Acoustic, 50.0, 60.0),
            });
            // Digital 50 and acoustic 60 describe the same pair through offset 10, so the set
            // keeps one.
            Assert.Single(new HashSet<AcousticValuePair<double>>
            {
                (AcousticValuePair<double>)new OffsetTranslator("Gain", 10).CreatePairFromDigitalValue(50.0, AnchoredAcousticProperty.Digital),
                (AcousticValuePair<double>)new OffsetTranslator("Gain", 10).CreatePairFromAcousticValue(60.0),
            });
        }

        // Tones whose levels differ only by rounding compare equal, so they hash alike.
        [Fact]
        public void TonesWhoseLevelsDifferByRoundingHashAlike()
        {
            // In double, 0.1 + 0.2 is not exactly 0.3, so with exact comparison the set would keep
            // two tones.
            Assert.Single(new HashSet<Tone> { new Tone(1000, 0.1 + 0.2), new Tone(1000, 0.3) });
            Assert.Single(new HashSet<MultiTone> { new MultiTone(new[] { 500d }, 0.1 + 0.2, 0), new MultiTone(new[] { 500d }, 0.3, 0) });
        }

        [Fact]
        public void SpectraKeepTheirTonesAndBandsInFrequencyOrder()
        {
            var spectrum = new Spectrum(new[] { new Tone(2000, 20), new Tone(500, 5) }, new SpectrumDefinition(500, 2000));

            // The tones were given out of order, yet the lookup for 500 finds level 5.
            Assert.Equal(5, spectrum.GetToneDefinedForFrequency(500).Level);
            // 317 bands from 4 × 25 = 100 to 320 × 25 = 8000 in 25 Hz steps give back the shared
            // Broadband317 instance rather than a new definition.
            Assert.Same(SpectrumDefinition.Broadband317, SpectrumDefinition.Create(Enumerable.Range(4, 317).Select(ix => ix * 25)));
        }

        // An id parsed from its memory context is the one its stored form reads back as.
        [Fact]
        public void AnIdParsedFromItsMemoryContextSurvivesItsStoredForm()
        {
            var id = ParameterIdentifier.Parse("NvmMemory3.Gain");

            // The memory-context prefix is part of the id and survives a Newtonsoft.Json round
            // trip.
            Assert.Equal(id, Newtonsoft.Json.JsonConvert.DeserializeObject<ParameterIdentifier>(Newtonsoft.Json.JsonConvert.SerializeObject(id)));
        }

        // Job: the common data directory is found among the candidate locations.
        [Fact]
        public void CommonDataPathSearchTakesTheFirstExistingDirectory()
        {
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var existing = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // The first existing candidate wins, and the missing one is skipped.
                ICommonDataPath search = new CommonDataPathSearch(new[] { missing, existing });
                Assert.Equal(existing, search.GetCommonDataPath());
                // Firmware assets sit in a FirmwareUpdate subfolder, and the default writable path
                // is the common path itself.
                Assert.Equal(Path.Combine(existing, "FirmwareUpdate"), search.GetFirmwareUpdateAssetsPath());
                Assert.Equal(existing, new DefaultWritableDataPath(search).GetWritableDataPath());

                // With no existing candidate the search throws FileNotFoundException naming the
                // path that was tried.
                var error = Assert.Throws<FileNotFoundException>(() => new CommonDataPathSearch(new[] { missing }).GetCommonDataPath());
                Assert.Contains(missing, error.Message);
            }
            finally
            {
                // Directory.Delete without recursion needs the directory empty, which it is, since
                // the test writes nothing into it.
                Directory.Delete(existing);
            }
        }

        [Fact]
        public void WordsConvertBetweenByteOrders()
        {
            // A word size of 2 splits the bytes into the words 1,2 and 3,4.
            var bigEndian = new EndiannessAwareByteArray(new byte[] { 1, 2, 3, 4 }, 2, Endianness.BigEndian);

            var little = bigEndian.ConvertTo(Endianness.LittleEndian);

            // Each 2-byte word is swapped, which gives 2, 1, 4, 3.
            Assert.Equal(new byte[] { 2, 1, 4, 3 }, little);
            // Converting to the order the array already has returns the same instance.
            Assert.Same(little, little.ConvertTo(Endianness.LittleEndian));
            // TargetPlatform is refused as a conversion target.
            Assert.Throws<InvalidOperationException>(() => bigEndian.ConvertTo(Endianness.TargetPlatform));
            // Three bytes do not make a whole number of 2-byte words.
            Assert.Throws<InvalidOperationException>(() => new EndiannessAwareByteArray(new byte[] { 1, 2, 3 }, 2, Endianness.BigEndian));
            // A null word size is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new EndiannessAwareByteArray(new byte[] { 1 }, null, Endianness.BigEndian));
        }

        [Fact]
        public void CrosRolesAndSidesMapToTheirCodes()
        {
            foreach (var role in new[] { CrosDeviceType.HearingAidOnly, CrosDeviceType.Receiver, CrosDeviceType.Transmitter })
            {
                // Each CROS role round-trips through its text code.
                Assert.Equal(role, CrosExtensions.FromPiccoloEnumString(role.ToPiccoloEnumString()));
            }

            Assert.False(CrosDeviceType.None.IsPartOfCrosSystem());
            Assert.Throws<ArgumentException>(() => CrosDeviceType.NotApplicable.ToPiccoloEnumString());
            // A text code outside the known roles throws ArgumentException.
            Assert.Throws<ArgumentException>(() => CrosExtensions.FromPiccoloEnumString("wicrosrx"));
            // StringToSide parses "Right", and GetOtherSide turns it into Left.
            Assert.Equal(Side.Left, SideFunctions.StringToSide("Right").GetOtherSide());
            // Side.Unknown fails argument validation.
            Assert.Throws<ArgumentOutOfRangeException>(() => Side.Unknown.ValidateArgument("side"));
        }
    }
}
