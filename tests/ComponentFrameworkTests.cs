/*
 * Defines small components and interfaces, then checks how the dependency framework wires them.
 * Members marked NeedsDependency are filled from the components and dependency-only objects given
 * to a container or to DependencyResolver, and listeners hear OnDependenciesResolved afterwards. A
 * preset index picks among several candidates, and marked sub-member collections are resolved with
 * their owner. Later checks cover hidden and unavailable components, dependent collections built
 * on an existing container, reflection discovery of plugins and factories, and async events.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using Xunit;

namespace ProFit.Tests.ComponentFramework
{
    public interface IClock
    {
    }

    public interface ISensor
    {
    }

    public interface IPlugin
    {
        IClock Clock { get; }
    }

    public interface IGreeter
    {
        string Greet();
    }

    [HiddenCommand]
    public interface IRawCommand
    {
    }

    public class Clock : IClock
    {
    }

    /// <summary>
    /// Carries a preset index, so a user with the same index can pick this sensor out of several.
    /// </summary>
    public class Sensor : ISensor, IHasPresetIndex
    {
        public Sensor(int presetIndex) => PresetIndex = presetIndex;

        public int PresetIndex { get; }
    }

    public class RawCommand : IRawCommand
    {
    }

    public class LimitedCommand
    {
    }

    public class Fitter : IDependencyResolutionListener
    {
        /// <summary>
        /// Set by the resolver, never by Fitter itself; the resolved clock is read through Clock.
        /// </summary>
        [NeedsDependency] private readonly IClock _clock = null;
        /// <summary>
        /// Not required, so it is left null when nothing offers an IDisposable instead of failing
        /// resolution.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IDisposable _optional = null;

        /// <summary>
        /// A getter-only collection property that the resolver fills with every ISensor it finds.
        /// </summary>
        [NeedsDependency]
        private IEnumerable<ISensor> Sensors { get; }

        public IClock Clock => _clock;

        public IDisposable Optional => _optional;

        /// <summary>
        /// -1 shows that the listener never ran; otherwise it holds the sensor count seen when it
        /// ran.
        /// </summary>
        public int SensorsSeenWhenResolved { get; private set; } = -1;

        /// <summary>
        /// Counts the sensors when the resolver reports completion; in the container built by
        /// TestProtocol the count is 2.
        /// </summary>
        public void OnDependenciesResolved() => SensorsSeenWhenResolved = Sensors.Count();
    }

    public class PresetSensorUser : IHasPresetIndex
    {
        /// <summary>
        /// With several sensors offered, the resolver picks the one whose preset index equals this
        /// object's.
        /// </summary>
        [NeedsDependency] private readonly ISensor _sensor = null;

        public PresetSensorUser(int presetIndex) => PresetIndex = presetIndex;

        public int PresetIndex { get; }

        public ISensor Sensor => _sensor;
    }

    public class SingleSensorUser
    {
        /// <summary>
        /// Has no preset index, so two offered sensors make this dependency ambiguous.
        /// </summary>
        [NeedsDependency] private readonly ISensor _sensor = null;
    }

    public class LimitedCommandUser
    {
        [NeedsDependency] private readonly LimitedCommand _limited = null;

        public LimitedCommand Limited => _limited;
    }

    public class Part
    {
        [NeedsDependency] private readonly IClock _clock = null;

        public IClock Clock => _clock;
    }

    public class Housing
    {
        /// <summary>
        /// The resolver walks into this list and fills each Part's dependencies as well.
        /// </summary>
        [SubMembersNeedDependencies] private readonly List<Part> _parts = new List<Part> { new Part(), new Part() };

        public IReadOnlyList<Part> Parts => _parts;
    }

    public class ClockPlugin : IPlugin
    {
        [NeedsDependency] private readonly IClock _clock = null;

        public IClock Clock => _clock;
    }

    public class SensorPlugin : IPlugin
    {
        /// <summary>
        /// Nothing in the discovery check offers an ISensor, so this plugin is not created.
        /// </summary>
        [NeedsDependency] private readonly ISensor _sensor = null;

        public IClock Clock => null;
    }

    public class ConfiguredPlugin : IPlugin
    {
        /// <summary>
        /// Needs a string argument, so discovery cannot create it.
        /// </summary>
        public ConfiguredPlugin(string configuration)
        {
        }

        public IClock Clock => null;
    }

    public class EnglishGreeter : IGreeter
    {
        public string Greet() => "Hello";
    }

    public class GermanGreeter : IGreeter
    {
        public string Greet() => "Hallo";
    }

    public class FriendlyGermanGreeter : GermanGreeter
    {
    }

    public abstract class GreeterFactory : ComponentFactory<string>
    {
    }

    public class EnglishGreeterFactory : GreeterFactory
    {
        /// <summary>
        /// The types reported by SerializationKnownTypes match the component types of the factories
        /// that are found.
        /// </summary>
        public override Type ComponentType => typeof(EnglishGreeter);

        /// <summary>
        /// The context string selects the factory; this one serves only en.
        /// </summary>
        public override bool IsComponentSupportedFor(string context) => context == "en";

        public override object CreateComponent(string context) => new EnglishGreeter();
    }

    public class GermanGreeterFactory : GreeterFactory
    {
        public override Type ComponentType => typeof(GermanGreeter);

        public override bool IsComponentSupportedFor(string context) => context == "de";

        public override object CreateComponent(string context) => new GermanGreeter();
    }

    /// <summary>
    /// Only offered through code, never found by reflection (it needs an argument).
    /// </summary>
    public class FriendlyGermanGreeterFactory : GreeterFactory
    {
        public FriendlyGermanGreeterFactory(bool friendly)
        {
        }

        /// <summary>
        /// Reports GermanGreeter as its type but creates the derived FriendlyGermanGreeter, which
        /// shows when this factory wins.
        /// </summary>
        public override Type ComponentType => typeof(GermanGreeter);

        public override bool IsComponentSupportedFor(string context) => context == "de";

        public override object CreateComponent(string context) => new FriendlyGermanGreeter();
    }

    /// <summary>
    /// A protocol-like container: the program's components derive from ComponentContainer and
    /// build their command set on first use.
    /// </summary>
    public class TestProtocol : ComponentContainer
    {
        public readonly Fitter Fitter = new Fitter();

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            // The first array holds the container's components. The second holds objects that only
            // fulfil dependencies, such as the clock.
            return new DependencyResolvingContainer(new object[] { Fitter, new Sensor(0), new Sensor(1) }, new object[] { new Clock() });
        }
    }

    public class ComponentFrameworkTests
    {
        [Fact]
        public void ContainerResolvesNeedsDependencyMembersAndNotifiesAfterwards()
        {
            var protocol = new TestProtocol();

            // Fetching a component builds the command set, and building it resolves Fitter's
            // dependencies.
            var fitter = protocol.GetComponent<Fitter>();

            Assert.Same(protocol.Fitter, fitter);
            Assert.NotNull(fitter.Clock);
            // The collection member and the getter-only property were set before the listener ran.
            Assert.Equal(2, fitter.SensorsSeenWhenResolved);
            // Nothing offers IDisposable, so the optional member stays null.
            Assert.Null(fitter.Optional);
            // The clock only fulfils dependencies; it is not one of the container's components.
            Assert.Null(protocol.GetComponent<IClock>());
            // Both sensors are components, so the type is supported and both are listed.
            Assert.True(protocol.IsComponentSupported<ISensor>());
            Assert.Equal(2, protocol.GetComponentsOfType<ISensor>().Count());
        }

        [Fact]
        public void MissingRequiredDependencyFailsWithoutNotifying()
        {
            var fitter = new Fitter();

            // Only Fitter is offered, so its required clock cannot be found. The exception names
            // the missing type, and the listener is not called.
            var exception = Assert.Throws<UnknownComponentDependencyException>(() => DependencyResolver.Resolve(new object[] { fitter }));

            Assert.Contains(typeof(IClock).ToString(), exception.Message);
            Assert.Equal(-1, fitter.SensorsSeenWhenResolved);
        }

        [Fact]
        public void SeveralCandidatesAreAmbiguousUnlessThePresetIndexDecides()
        {
            var sensors = new object[] { new Sensor(0), new Sensor(1) };
            // With two sensors and no preset index, the resolver cannot choose and throws.
            Assert.Throws<AmbiguousComponentDependenciesException>(() => DependencyResolver.Resolve(new object[] { new SingleSensorUser() }, sensors));

            var user = new PresetSensorUser(1);
            // Preset index 1 selects Sensor(1) from the same two.
            DependencyResolver.Resolve(new object[] { user }, sensors);
            Assert.Same(sensors[1], user.Sensor);
        }

        [Fact]
        public void SubMembersAreResolvedWithTheirOwner()
        {
            var housing = new Housing();
            var clock = new Clock();

            // Only the housing is passed in, yet both parts in its marked list receive the clock.
            DependencyResolver.Resolve(new object[] { housing }, new object[] { clock });

            Assert.All(housing.Parts, part => Assert.Same(clock, part.Clock));
        }

        [Fact]
        public void HiddenAndUnavailableComponentsStillFulfilDependencies()
        {
            var raw = new RawCommand();
            var limited = new LimitedCommand();
            var user = new LimitedCommandUser();
            // The availability predicate rejects LimitedCommand, and a null logger is accepted.
            // Dependencies are resolved while the container is built, so the user's field is
            // already set.
            var container = new DependencyResolvingContainer(new object[] { raw, limited, user }, null, categorizedLogger: null, availabilityPredicate: c => !(c is LimitedCommand));

            Assert.Same(limited, user.Limited);
            // A [HiddenCommand] component can be fetched but is only reported when asked for.
            Assert.Same(raw, container.GetComponent<IRawCommand>());
            Assert.False(container.Contains<IRawCommand>());
            Assert.True(container.Contains<IRawCommand>(includeHidden: true));
            // Hidden components are left out of the available names.
            Assert.DoesNotContain(typeof(RawCommand).FullName, container.GetAvailableComponentNames());
            // A component failing the availability predicate is not offered at all.
            Assert.Null(container.GetComponent<LimitedCommand>());
            Assert.True(container.Contains<LimitedCommand>(includeHidden: true));
            // Enumerating the container (a protocol's command list) gives every component.
            Assert.Equal(new object[] { raw, limited, user }, container);
        }

        [Fact]
        public void DependentCollectionResolvesNewComponentsAgainstTheExistingOnes()
        {
            var sensor = new Sensor(0);
            var commands = new DependencyResolvingContainer(new object[] { sensor }, new object[] { new Clock() });
            var part = new Part();
            var user = new SingleSensorUser();

            // Only the new components are passed in. They are resolved against the existing sensor
            // and the clock, and the dependent collection also serves the existing components.
            var dependent = commands.BuildDependentCollection(new object[] { part, user }, null, null);

            Assert.NotNull(part.Clock);
            Assert.Same(sensor, dependent.GetComponent<ISensor>());
            Assert.Same(part, dependent.GetComponent<Part>());
        }

        [Fact]
        public void DiscoveryCreatesOnlyTypesTheContainerCanServe()
        {
            var clock = new Clock();
            var container = new CompositeComponentContainer(new[] { new DependencyResolvingContainer(new object[] { clock }) });

            // Scans the assembly that holds IPlugin and creates only the implementations this
            // container can satisfy.
            var plugins = ObjectDiscoveryMechanism.Common.DiscoverAndCreateObjects<IPlugin>(typeof(IPlugin).Assembly, container, DiscardCategorizedLogger.Common);

            // SensorPlugin needs an ISensor nobody offers; ConfiguredPlugin has no empty constructor.
            var plugin = Assert.Single(plugins);
            Assert.IsType<ClockPlugin>(plugin);
            Assert.Same(clock, plugin.Clock);
        }

        [Fact]
        public void ReflectionDiscoveryFindsFactoriesAndPreferredOnesWin()
        {
            var emptyDirectory = Directory.CreateTempSubdirectory().FullName;
            // The directory is empty, yet the two greeter factories defined here are still found.
            var discovery = new ReflectionComponentDiscoveryMechanism<GreeterFactory, string>(assemblyDirectory: emptyDirectory);

            Assert.Equal("Hallo", discovery.CreateComponent<IGreeter>("de").Greet());
            Assert.Equal(new[] { typeof(EnglishGreeter), typeof(GermanGreeter) }, discovery.SerializationKnownTypes().OrderBy(t => t.Name));
            // No factory supports fr.
            Assert.Throws<UnknownComponentException<IGreeter>>(() => discovery.CreateComponent<IGreeter>("fr"));

            // The returned mechanism asks the added factory first. de now gives the friendly
            // greeter, while en still goes to the factory that was found.
            var preferred = discovery.AddPreferredFactories(new FriendlyGermanGreeterFactory(true));
            Assert.IsType<FriendlyGermanGreeter>(preferred.CreateComponent<IGreeter>("de"));
            Assert.IsType<EnglishGreeter>(preferred.CreateComponent<IGreeter>("en"));
        }

        [Fact]
        public async Task AnAsyncEventWaitsForEverySubscriberAndReportsTheirFailures()
        {
            // The first subscriber fails only after yielding, so its failure arrives
            // asynchronously; the second subscriber completes at once.
            AsyncEventHandler<int> handler = async (sender, argument, token) => { await Task.Yield(); throw new InvalidOperationException(); };
            handler += (sender, argument, token) => Task.CompletedTask;

            // InvokeSafelyAsync passes the subscriber's exception on to the awaiting caller.
            await Assert.ThrowsAsync<InvalidOperationException>(() => handler.InvokeSafelyAsync(this, 1));
        }
    }
}
