/*
 * Sets up the standalone client as a blank patient record that is always valid. Fetch resets the
 * client, stamps its creation time and installs an empty dummy patient. It then attaches a new
 * SAAudiogram, which loads the default audiogram from SALibrary, and lets the base class finish.
 * If any step throws, the client is reset again before the exception is rethrown. Sessions come
 * from the library singleton.
 */
using ProFit.OfficeSystem;
using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;
using ProFit.OfficeSystem.OfficeSystem;

namespace MineDex.OfficeSystem.Standalone
{
    public class SAClient : OfficeSystemClient
    {
        public SAClient()
        {
            Initialize();
            Fetch();
        }



        public override void Fetch()
        {
            Initialize();

            try
            {
                IsValid = true;       // Always true since you cannot create invalid records.
                CreateDateUtc = DateTime.UtcNow;

                // Empty name, no birth date and unknown gender; SARoot later replaces this with
                // the saved or prompted patient.
                UpdateDummy(new OfflinePatient(string.Empty, null, OfficeSystemClientGender.Unknown));

                Audiogram = new SAAudiogram();

                base.Fetch();
            }
            catch (Exception)
            {
                // Resetting here means a failed fetch does not leave a half-filled client behind.
                Initialize();
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="List{T}"/> of OfficeSystemFittingSession.
        /// </summary>
        /// <returns>List(Of OfficeSystemFittingSession)</returns>
        protected override List<IOfficeSystemFittingSession> GetSessions()
        {
            return OfficeSystemLibrary.Instance.BuildSessionsCollection();
        }
    }
}
