/*
 * Forwards every Notify event raised by the injected IPatientBaseEventPublisher to this object's
 * own Notify subscribers, with the original sender and arguments unchanged.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;

namespace ProFit.OfficeSystem.PatientBase
{
    public class PatientBaseEventPublisher : IEventPublisher
    {
        public event EventHandler Notify;


        public PatientBaseEventPublisher(IPatientBaseEventPublisher patientBaseAPIEventPublisher)
        {
            patientBaseAPIEventPublisher.Notify += patientBaseAPIEventPublisher_Notify;
        }

        private void patientBaseAPIEventPublisher_Notify(object sender, EventArgs e)
        {
            Notify?.Invoke(sender, e);
        }
    }
}
