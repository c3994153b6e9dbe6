/*
 * Holds the profile of one Patient Base user as plain settable properties, filled in after
 * construction by whoever creates or loads the user. Name is private and written only in the
 * constructor, so in this class only Username exposes the name to callers.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;

namespace ProFit.OfficeSystem.PatientBase
{
    /// <summary>
    /// A class that represents a PatientBaseUser
    /// </summary>
    public class PatientBaseUser : IPatientBaseUser
    {
        /// <summary>
        /// Constructor for a new PatientBaseUser
        /// </summary>
        /// <param name="userName"></param>
        public PatientBaseUser(string userName)
        {
            // The constructor sets only the two name properties, both to the same value; Id stays
            // Guid.Empty and Active and EulaSigned stay false until assigned, so a user built this
            // way counts as inactive.
            Name = userName;
            Username = userName;
        }

        #region Private Properties

        /// <summary>
        /// A string that represents the username of this user
        /// </summary>
        private string Name { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// The globally unique ID for the user
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// A string that represents the username of this user
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// A string that represents the user's first name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// A string that represents the user's last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// The role the user is assigned to
        /// </summary>
        public PatientBaseRole Role { get; set; }

        /// <summary>
        /// Flag to determine whether or not the user has agreed to the EULA
        /// </summary>
        public bool EulaSigned { get; set; }

        /// <summary>
        /// This determines whether a user will be allow to login or not.
        /// </summary>
        public bool Active { get; set; }
        #endregion
    }
}
