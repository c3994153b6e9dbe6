using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The actions of one patient on one day.
    /// </summary>
    public interface IPatientBaseSession
    {
        IEnumerable<IPatientBaseAction> Actions { get; }
        IEnumerable<IPatientBaseAction> ActionHeaders { get; }
        DateTime SessionDate { get; set; }

        void ClearCache();
    }
}
