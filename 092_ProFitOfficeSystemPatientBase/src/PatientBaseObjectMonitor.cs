/*
 * Keeps static weak-reference lists of patient-base sessions and patients, so that tracking them
 * does not keep them from being garbage collected. Sessions and patients are registered once each,
 * and duplicates are skipped. Sessions can then be told to clear their caches, either by calendar
 * day or all at once.
 */
using System;
using System.Collections.Generic;
using ProFit.OfficeSystem.PatientBase.Common;


namespace ProFit.OfficeSystem.PatientBase
{
    public class PatientBaseObjectMonitor
    {
        /// <summary>
        /// Dead entries are skipped during scans but never removed, so the list only grows.
        /// </summary>
        private static List<WeakReference> _sessions = new List<WeakReference>(10);
        internal static void RegisterSession(IPatientBaseSession session)
        {
            // A live session with the same SessionDate blocks a second registration; this compares
            // the full DateTime, while the dirty broadcast matches by date alone.
            foreach (WeakReference wr in _sessions)
            {
                if (wr.IsAlive)
                {
                    IPatientBaseSession s = (IPatientBaseSession)wr.Target;
                    if (s.SessionDate == session.SessionDate)
                        return;
                }
            }
            _sessions.Add(new WeakReference(session));
        }
        /// <summary>
        /// Only the calendar day is compared, so an evening action group clears a session
        /// registered that morning.
        /// </summary>
        internal static void BroadcastSessionDirty(DateTime actionGroup)
        {
            foreach (WeakReference wr in _sessions)
            {
                if (wr.IsAlive)
                {
                    IPatientBaseSession s = (IPatientBaseSession)wr.Target;
                    if (s.SessionDate.Date.Equals(actionGroup.Date))
                        s.ClearCache();
                }
            }
        }

        private static List<WeakReference> _patients = new List<WeakReference>(10);

        /// <summary>
        /// Unlike BroadcastSessionDirty, this ignores dates and clears the cache of every live
        /// session.
        /// </summary>
        public static void MarkAllSessionsDirty()
        {
            foreach (WeakReference wr in _sessions)
            {
                if (wr.IsAlive)
                {
                    IPatientBaseSession s = (IPatientBaseSession)wr.Target;
                    s.ClearCache();
                }
            }
        }

        /// <summary>
        /// If a live patient with the same ID is already held, the new object is not tracked; only
        /// the first instance stays registered.
        /// </summary>
        internal static void RegisterPatient(IPatientBasePatient patient)
        {
            foreach (WeakReference wr in _patients)
            {
                if (wr.IsAlive)
                {
                    IPatientBasePatient s = (IPatientBasePatient)wr.Target;
                    if (s.ID == patient.ID)
                        return;
                }
            }
            _patients.Add(new WeakReference(patient));
        }
    }
}
