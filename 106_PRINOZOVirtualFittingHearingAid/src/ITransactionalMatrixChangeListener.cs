using System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>
    /// Takes a new hearing-aid configuration (a receiver change) inside a transaction: listeners hear
    /// of the completed change when the returned object is disposed.
    /// </summary>
    public interface ITransactionalMatrixChangeListener
    {
        IDisposable BeginHearingAidConfigurationUpdateTransaction(IHearingAidConfiguration newConfiguration);
    }
}
