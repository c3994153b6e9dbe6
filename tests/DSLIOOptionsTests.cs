using System.Collections.ObjectModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingViews.DSLIOOptions;
using Xunit;

namespace ProFit.Tests.DSLIOOptions
{
    /// <summary>
    /// The DSL i/o options dialog: its OK button hands DSLv5Options.Dirty to OKCommand as DoBestFit, so a
    /// best fit runs only when something changed since the options were loaded.
    /// </summary>
    public class DSLIOOptionsTests
    {
        [Fact]
        public void OptionsAreDirtyOnlyAfterAChangeSinceLoading()
        {
            var options = new DSLv5Options();
            var adult = new PatientTypeItem("Adult", PatientType.Adult);
            var child = new PatientTypeItem("Child", PatientType.Child);
            options.PatientTypeList = new ObservableCollection<PatientTypeItem> { adult, child };

            options.Loading = true;
            options.PatientType = adult;
            Assert.False(options.Dirty);
            options.Loading = false;
            Assert.False(options.Dirty);

            options.PatientType = child;
            Assert.True(options.Dirty);
        }
    }
}
