using System.Reflection;
using System.Runtime.CompilerServices;
using ModuleApiProxyLib;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.Noah4;
using ProFit.Tests.OfficeSystem;
using SharedLib.Models;
using Xunit;

namespace ProFit.Tests.Noah4
{
    /// <summary>
    /// Noah 4 host and remote fitting on Noah 4: the Noah 4 root (131) connected, as its start connects it, through
    /// the module API it creates (108's Noah4ZendavexApi) to the module API proxy stand-in.
    /// </summary>
    [Collection("OfficeSystems")]
    public class Noah4RootTests
    {
        [Fact]
        public void LinksPatientIsSelectedByItsIdentifierAtStart()
        {
            using var noah = new ConnectedRoot();
            var patient = Guid.NewGuid().ToString();
            // Noah's patient carries the link's identifier (put there when the link was made).
            noah.Root.Noah4.PutInfoByPatientID(patient);

            Assert.Equal(SelectPatientResult.IdentifierAndPatientWasSelected, noah.Root.SelectPatientUsingIdentifier(patient));
            Assert.Equal("Patient", noah.Root.CurrentClient.LastName);
            Assert.Equal(SelectPatientResult.NoIdentifier, noah.Root.SelectPatientUsingIdentifier(Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// A link's patient enrolled in an earlier run: the identifier put through one module start's
        /// proxy is found by the next start, whose module API starts a proxy of its own.
        /// </summary>
        [Fact]
        public void PatientEnrolledInAnEarlierRunIsFoundByTheLink()
        {
            var patient = Guid.NewGuid().ToString();
            using (var earlier = new ConnectedRoot())
                earlier.Root.Noah4.PutInfoByPatientID(patient);

            using var noah = new ConnectedRoot();
            Assert.Equal(SelectPatientResult.IdentifierAndPatientWasSelected, noah.Root.SelectPatientUsingIdentifier(patient));
        }

        [Fact]
        public void PatientSwitchedInNoahReachesTheRootsPatientChange()
        {
            using var noah = new ConnectedRoot();
            int changed = 0;
            noah.Root.PatientChanged += (sender, e) => changed++;

            // The module API library hands on what Noah's event hub broadcasts.
            typeof(ModuleApiLib).GetMethod("OnEventReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ModuleApiLib.Instance, new object[] { null, new NotifyEventArgs { Notification = NotificationType.PatientSwitched } });

            // The session is left, the patient refetched, the module reconnected and back at Welcome.
            Assert.Equal(new[] { "AttemptExitSession", "NavigateToWelcome" }, noah.Observer.Calls.Where(c => c is "AttemptExitSession" or "NavigateToWelcome"));
            Assert.Equal(2, changed);
            Assert.True(noah.Root.Noah4.CurrentPatient.IsSet());
        }

        /// <summary>
        /// A Noah 4 root started as its Initialize starts it, on a Noah installed: its module API made
        /// and connected as the fitting module, its patient fetched. Its library (the version reader,
        /// the audiogram) reads the application paths through advapi32 and can't stand here: the
        /// version is read from the module API as the library reads it, and the audiogram is not fetched.
        /// </summary>
        private sealed class ConnectedRoot : IDisposable
        {
            private static readonly FieldInfo RootField = typeof(Noah4Root).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            private static readonly FieldInfo AudiogramField = typeof(Noah4Root).Assembly.GetType("ProFit.OfficeSystem.Noah4.Noah4Audiogram").GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            private readonly OfficeSystemSingletons _singletons = new OfficeSystemSingletons();
            private readonly object _earlierRoot = RootField.GetValue(null);

            public ConnectedRoot()
            {
                Root = (Noah4Root)RuntimeHelpers.GetUninitializedObject(typeof(Noah4Root));
                Set("_logger", BasicLogManager.GetLogger(typeof(Noah4Root)));
                Set("_moduleID", (int)ModuleIDEnum.ZenrovioFitting);
                typeof(Noah4Root).GetProperty("IsNoah4Installed").SetValue(Root, true);
                Observer = DispatchProxy.Create<INoah4Observer, RecordingObserver>() as RecordingObserver;
                Root.UIObserver = (INoah4Observer)(object)Observer;
                RootField.SetValue(null, Root);
                AudiogramField.SetValue(null, RuntimeHelpers.GetUninitializedObject(AudiogramField.FieldType));
                Call("SetInitialized", true);
                Call("GetNewModuleAPIWrapper");
                Assert.True((bool)Call("ConnectToNoah", false, false));
                Call("SetVersion", Root.Noah4.GetVersion());
                Call("SetCurrentClient");
            }

            public Noah4Root Root { get; }
            public RecordingObserver Observer { get; }

            public void Dispose()
            {
                Root.Shutdown();
                Root.Noah4.Dispose();
                AudiogramField.SetValue(null, null);
                RootField.SetValue(null, _earlierRoot);
                _singletons.Dispose();
            }

            private void Set(string field, object value) =>
                typeof(Noah4Root).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Root, value);

            private object Call(string method, params object[] args) =>
                typeof(Noah4Root).GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                    .Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(Root, args);
        }

        /// <summary>The host's observer: runs the root's UI-thread work at once, leaves the session when asked, records each call.</summary>
        public class RecordingObserver : DispatchProxy
        {
            public List<string> Calls { get; } = new List<string>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add(method.Name);
                if (method.Name == nameof(INoah4Observer.ExecuteOnUIThread))
                    return ((Delegate)args[0]).DynamicInvoke((object[])args[1]);
                if (method.Name == nameof(INoah4Observer.AttemptExitSession))
                    return true;
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }
    }
}
