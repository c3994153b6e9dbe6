/*
 * Checks the demo indicators of tone generation against proxy devices. Aid, a DispatchProxy,
 * serves parameter reads from its Values dictionary and records every call with its arguments, so
 * the tests can assert both what was written and in which order. Indicators receive their
 * collaborators from a DependencyResolvingContainer built over the proxies, the eight-channel DSP
 * and the compiled serializer factory. Playing an indicator reads its parameters, writes the demo
 * parameters, commits, and then sends the play command on a separate proxy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.DspChannels.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.ToneGeneration
{
    /// <summary>
    /// Uses the Aid proxy below for both parameter access and the play command.
    /// </summary>
    public class DemoIndicatorTests
    {
        /// <summary>A device: answers reads from its values and records the calls made on it.</summary>
        public class Aid : DispatchProxy
        {
            /// <summary>
            /// Parameter values the device reports; each read looks up its requested identifiers
            /// here.
            /// </summary>
            public Dictionary<ParameterIdentifier, object> Values { get; } = new();
            /// <summary>
            /// Every intercepted call in order, with its arguments, including the reads and the
            /// Contains checks.
            /// </summary>
            public List<(string Name, object[] Args)> Calls { get; } = new();

            /// <summary>
            /// The interface method's name selects the answer; the arguments are used as the
            /// interface passes them.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add((targetMethod.Name, args));
                switch (targetMethod.Name)
                {
                    // Copies only the requested identifiers into a fresh result; an identifier
                    // missing from Values throws KeyNotFoundException.
                    case "ReadValuesAsync":
                        var read = new DigitalInstrumentValues();
                        foreach (var id in (IEnumerable<ParameterIdentifier>)args[0])
                            read[id] = Values[id];
                        return Task.FromResult(read);
                    // Availability is answered by whether Values holds the identifier.
                    case "Contains":
                        return Values.ContainsKey((ParameterIdentifier)args[0]);
                    default:
                        // Any other method is treated as a command: Task-returning ones complete
                        // at once, and all others return null.
                        return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
                }
            }
        }

        [Fact]
        public async Task PlayingAToneIndicatorWritesItsDemoParametersCommitsThenPlaysIt()
        {
            // DispatchProxy.Create returns an instance of a generated type derived from Aid, which
            // is why the cast below goes through object.
            var access = DispatchProxy.Create<IDigitalParameterAccess, Aid>();
            var aid = (Aid)(object)access;
            aid.Values[new ParameterIdentifier("PowerOnIndicatorTone")] = new Tone(2000, -10.0);
            var play = DispatchProxy.Create<IPlayIndicatorCommand, Aid>();
            // 0x03 is the tone index the assertions expect in SSIToneIdx; true and false are
            // expected back in the sine-generator and unique-tone enables.
            var indicator = new CommonToneDemoIndicatorV1(Indicator.PowerOn, new ParameterIdentifier("PowerOnIndicatorTone"), true, false, 0x03, 0x00);
            // The container injects the access proxy, the play proxy, the DSP and the serializer
            // factory into the indicator before it is played.
            new DependencyResolvingContainer(new object[] { access, play, EightChannelDsp.Common, CompiledParameterSerializerFactory.Common })
                .BuildDependentCollection(new object[] { indicator }, null, null);

            await indicator.PlayAsync();

            // The access proxy records only its own calls, so the play command does not appear
            // here; the write comes between the read and the commit.
            Assert.Equal(new[] { "ReadValuesAsync", "WriteValues", "CommitWritesAsync" }, aid.Calls.Select(c => c.Name));
            // Calls[1] is WriteValues, whose first argument holds the values written.
            var written = (DigitalInstrumentValues)aid.Calls[1].Args[0];
            Assert.Equal(new Tone(2000, -10.0), written[new ParameterIdentifier("SineGeneratorTone")]);
            Assert.Equal((byte)3, written[new ParameterIdentifier("SSIToneIdx")]);
            Assert.Equal(true, written[new ParameterIdentifier("SSISineGeneratorEnable")]);
            Assert.Equal(false, written[new ParameterIdentifier("SSIUniqueToneIndicatorEnable")]);
            // The channel index is derived from the tone's 2000 Hz frequency using the same DSP
            // channel set the container received.
            Assert.Equal(EightChannelDsp.Common.DspChannelSet.ChannelIndexForFrequency(2000), written[new ParameterIdentifier("SSIToneChIdx")]);
            // The play proxy receives exactly one call, carrying the indicator's identity.
            Assert.Equal(Indicator.PowerOn, ((Aid)(object)play).Calls.Single().Args[0]);
        }

        [Fact]
        public void AVoiceIndicatorIsValidOnlyWhenTheDeviceHoldsEveryParameterItNames()
        {
            var access = DispatchProxy.Create<IDigitalParameterAccess, Aid>();
            var aid = (Aid)(object)access;
            // All four speech parameters are present with value 0, but PowerOnCueEnable is not.
            foreach (var name in new[] { "PowerOnIndicatorSpeechIndex", "PowerOnIndicatorSpeechLevel", "CueIndicatorSpeechIndex", "CueIndicatorSpeechLevel" })
                aid.Values[new ParameterIdentifier(name)] = 0;
            var withCue = new CommonVoiceDemoIndicatorV1(Indicator.PowerOnVoiceIndicator, PhrasePresentationType.PowerOn,
                "PowerOnIndicatorSpeechIndex", "PowerOnIndicatorSpeechLevel", new ParameterIdentifier("PowerOnCueEnable"));
            var withoutCue = new CommonVoiceDemoIndicatorV1(Indicator.PowerOnVoiceIndicator, PhrasePresentationType.PowerOn,
                "PowerOnIndicatorSpeechIndex", "PowerOnIndicatorSpeechLevel", null);

            // withCue names PowerOnCueEnable, which the device does not hold, so it must be
            // invalid; withoutCue names only parameters that are present.
            Assert.False(withCue.IsValidFor((IParameterAvailabilityProvider)access));
            Assert.True(withoutCue.IsValidFor((IParameterAvailabilityProvider)access));
        }

        // Indicators: the power-on group built for a device plays the power-on tone for its tone and the power-on voice
        // indicator for its voice prompt.
        [Fact]
        public async Task ThePowerOnGroupPlaysThePowerOnToneAndThePowerOnVoiceIndicator()
        {
            var access = DispatchProxy.Create<IDigitalParameterAccess, Aid>();
            var aid = (Aid)(object)access;
            aid.Values[new ParameterIdentifier("PowerOnIndicatorTone")] = new Tone(2000, -10.0);
            foreach (var name in new[] { "PowerOnIndicatorSpeechIndex", "PowerOnIndicatorSpeechLevel", "CueIndicatorSpeechIndex", "CueIndicatorSpeechLevel" })
                aid.Values[new ParameterIdentifier(name)] = 0;
            // The context exposes the proxy as its available parameters and reports no memory
            // indices.
            var context = Answers.Create<IDeviceContext>(("get_AvailableParameters", _ => access), ("get_AvailableMemoryIndices", _ => new int[0]));
            // The factory builds the indicator access for this context, and the power-on group is
            // looked up by the name "PowerOn".
            var group = ((IIndicatorAccess)new IndicatorAccessFactoryV1().CreateComponent(context)).GetIndicatorGroup("PowerOn");
            var play = DispatchProxy.Create<IPlayIndicatorCommand, Aid>();
            new DependencyResolvingContainer(new object[] { access, play, EightChannelDsp.Common, CompiledParameterSerializerFactory.Common })
                .BuildDependentCollection(new object[] { group.ToneIndicator, group.VoiceIndicator }, null, null);

            await group.ToneIndicator.PlayAsync();
            await group.VoiceIndicator.PlayAsync();

            // Both plays go to the one play proxy in order; the tone uses Indicator.PowerOnTone
            // rather than the Indicator.PowerOn of the stand-alone tone indicator.
            Assert.Equal(new object[] { Indicator.PowerOnTone, Indicator.PowerOnVoiceIndicator }, ((Aid)(object)play).Calls.Select(c => c.Args[0]));
        }
    }
}
