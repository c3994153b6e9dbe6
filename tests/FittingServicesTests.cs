using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SelfCheck.Implementation;
using PRINOZO.Fitting.Services.Tinnitus;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using Xunit;

namespace ProFit.Tests.FittingServices
{
    public class FittingServicesTests
    {
        /// <summary>Answers reads with the stored band levels and records the writes and commits.</summary>
        public class BandsAid : DispatchProxy
        {
            public List<double> Bands { get; set; }
            public List<(string Name, object[] Args)> Calls { get; } = new();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add((targetMethod.Name, args));
                switch (targetMethod.Name)
                {
                    case "ReadValuesAsync":
                        var id = ((IEnumerable<ParameterIdentifier>)args[0]).Single();
                        return Task.FromResult(new DigitalInstrumentValues { [id] = Bands });
                    case "WriteValues":
                        return null;
                    case "CommitWritesAsync":
                        return Task.CompletedTask;
                    default:
                        throw new NotSupportedException(targetMethod.Name);
                }
            }
        }

        public class NoFeature : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod.Name);
        }

        [Fact]
        public async Task TinnitusWizardMutesBandsInTheAidsRamAndCommits()
        {
            var context = new FittingServiceFactoryContext(null, new FirmwareConfigurationVersion(20, 1, 1, 1, 0), null, null, null,
                Array.Empty<PRINOZO.VirtualFitting.Services.Framework.IVirtualFittingService>(), Array.Empty<PRINOZO.VirtualFitting.Features.Framework.IFeature>(), null, null, null, null);
            var service = (ITinnitusRamUpdateService)new TinnitusRamUpdateServiceFactory().CreateComponent(context);
            var access = DispatchProxy.Create<IDigitalParameterAccess, BandsAid>();
            var aid = (BandsAid)(object)access;
            aid.Bands = Enumerable.Repeat(-10.0, 16).ToList();
            DependencyResolver.Resolve(new object[] { service }, new object[] { access, DispatchProxy.Create<ITinnitusFeature, NoFeature>() });

            await service.MuteTinnitusStimulusBandsAsync(new[] { 2, 5 });

            Assert.Equal(new[] { "ReadValuesAsync", "WriteValues", "CommitWritesAsync" }, aid.Calls.Select(c => c.Name));
            var written = ((DigitalInstrumentValues)aid.Calls[1].Args[0]).Single();
            Assert.Equal(new ParameterIdentifier("LiveControl", "TinnitusTherapySubBandShaping"), written.Key);
            Assert.Equal(Enumerable.Range(0, 16).Select(i => i == 2 || i == 5 ? -127 : -10), (IEnumerable<int>)written.Value);
        }

        [Fact]
        public void SelfCheckGradeReadsTheAidsGradeNumbers()
        {
            Assert.Equal(0, "1".ToSelfCheckGrade().ToPercent());
            Assert.Equal(50, "2".ToSelfCheckGrade().ToPercent());
            Assert.Equal(100, "3".ToSelfCheckGrade().ToPercent());
            Assert.Equal(-1, "0".ToSelfCheckGrade().ToPercent());
        }
    }
}
