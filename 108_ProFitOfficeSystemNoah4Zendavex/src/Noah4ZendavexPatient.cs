/*
 * Wraps a proxy patient whose fields are copied once at construction. Its sessions are fetched
 * lazily and cached under Noah4ZendavexApi's static lock until ClearCurrentSessions runs. A null
 * proxy patient leaves every property at its default and makes IsSet false, which makes the API
 * refetch the patient on its next CurrentPatient read. Setup data is read and written straight
 * through the proxy on each call.
 */
using System;
using System.Runtime.Versioning;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Models;
using Zenrovio.Shared.Controls.WPF;
using ModuleApiProxyLib;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
    [SupportedOSPlatform("windows")]
    class Noah4ZendavexPatient : IPatient
    {
        private readonly INoah4ZendavexApi _apiInstance;
        private readonly Patient _patient;
        /// <summary>
        /// With a null patient, Id stays 0, the dates stay DateTime.MinValue and the strings stay
        /// null.
        /// </summary>
        public Noah4ZendavexPatient(INoah4ZendavexApi apiInstance, Patient patient)
        {
            _apiInstance = apiInstance;
            if (patient != null)
            {
                Id = patient.Id;
                BirthDate = patient.BirthDate;
                CreateDate = patient.CreateDate;
                FirstName = patient.FirstName;
                Gender = patient.Gender;
                LastName = patient.LastName;
                Email = patient.Email;
            }
            _patient = patient;
        }
        public int Id { get; }
        public DateTime BirthDate { get; }
        public DateTime CreateDate { get; }
        public string FirstName { get; }
        public short Gender { get; }
        public string LastName { get; }
        ISessions _currentSessions;
        public ISessions Sessions
        {
            get
            {
                lock (Noah4ZendavexApi._currentInfoLock)
                {
                    // GetSessions takes no patient argument; the wrapped list is kept until
                    // ClearCurrentSessions sets this back to null.
                    if (_currentSessions == null)
                    {
                        _currentSessions = new Noah4ZendavexSessions(_apiInstance, AsyncHelper.RunSync(async () =>
                                                                                                     await ModuleApiLib.Instance.GetSessions()));
                    }

                    return _currentSessions;
                }
            }
        }

        internal void ClearCurrentSessions()
        {
            lock (Noah4ZendavexApi._currentInfoLock)
            {
                _currentSessions = null;
            }
        }

        public string Email { get; }

        public void SetSetupData(byte[] data)
        {
            AsyncHelper.RunSync(async () =>
                                {
                                    await ModuleApiLib.Instance.SetSetupData(data);
                                });
        }

        public byte[] GetSetupData()
        {
            return AsyncHelper.RunSync(ModuleApiLib.Instance.GetSetupData);
        }

        /// <summary>
        /// True only when a proxy patient was supplied; while false,
        /// Noah4ZendavexApi.CurrentPatient refetches on every read.
        /// </summary>
        public bool IsSet()
        {
            return _patient != null;
        }
    }
}
