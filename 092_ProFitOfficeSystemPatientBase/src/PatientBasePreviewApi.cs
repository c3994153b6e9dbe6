/*
 * Implements the patient base API over a SQL data provider passed to the constructor.
 * GetClientChildren asks the provider for a client's children and turns each into a patient.
 * Creating each patient can call GetClientChildren again, so the lookup recurses through all
 * descendants. Any failure is logged, and the caller gets whatever list was built.
 */
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.OfficeSystem.PatientBase
{
    public partial class PatientBasePreviewApi : IPatientBaseAPI, IDisposable
    {
        public PatientBasePreviewApi(SqlPatientBaseDataProvider provider)
        {
            PatientBaseDataProvider = provider;
        }
        public IPatientBaseAPIVersion ClientVersion { get; private set; }
        public void Dispose()
        {
        }

        public IPatientBasePatient CurrentPatient { get; private set; }

        public Guid SessionToken { get; private set; }

        public IPatientBaseUser CurrentUser { get; private set; }

        public IList<IPatientBaseModule> Modules { get; private set; }

        public IPatientBaseEventPublisher EventPublisher { get; private set; }

        public IPatientBaseDataProvider PatientBaseDataProvider { get; private set; }

        public IList<IPatientBasePatient> GetClientChildren(Guid clientId)
        {
            var childrenClients = new List<IPatientBasePatient>();

            try
            {
                // The cast throws InvalidCastException if the provider lacks client management.
                // The catch below handles it, so the caller receives an empty list.
                var children = ((IPatientBaseClientManagement)PatientBaseDataProvider).GetChildrenOfClient(
                    SessionToken, clientId);

                if (children != null)
                {
                    // AddRange enumerates the projection one item at a time, so a failure partway
                    // through can leave the children built before the error in the returned list.
                    childrenClients.AddRange(children.Select(client => PatientBasePatient.CreatePatient(this, client)));
                }
            }
            catch (Exception ex)
            {
                // The error is logged under the PatientBaseAPI type rather than this class.
                BasicLogManager.GetLogger(typeof(PatientBaseAPI)).Error("Error get client children", ex);
            }

            return childrenClients;
        }
    }
}
