using System;
using System.Collections.Generic;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// This interface specifies methods that can be called to either
    /// read or write client data in a Patient Base database.
    /// </summary>
    public interface IPatientBaseClientManagement
    {
        /// <summary>
        /// Search the patient base for clients matching the
        /// search string.
        ///
        /// Normally, all fields in the Client's table will be
        /// searched for the given search string.  If the serach string
        /// contains a comma, then the search will be limited to the 
        /// first name and last name fields.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="startingRecord"></param>
        /// <param name="count"></param>
        /// <param name="searchValue">A string with some or all of a client's first and/or last name.</param>
        /// <returns>A list of clients matching the search string</returns>
        ISearchResult SearchPatientList(Guid sessionToken, int startingRecord, int count, string searchValue);

        /// <summary>
        /// Return clients with a matching birthdate
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="startingRecord"></param>
        /// <param name="count"></param>
        /// <param name="birthdate">the birthdate to search for</param>
        ISearchResult SearchPatientList(Guid sessionToken, int startingRecord, int count, DateTime birthdate);

        /// <summary>
        /// Search the patient base for clients matching the
        /// search string. Does not require a valid session.
        ///
        /// Normally, all fields in the Client's table will be
        /// searched for the given search string.  If the search string
        /// contains a comma, then the search will be limited to the 
        /// first name and last name fields.
        /// </summary>
        /// <param name="startingRecord"></param>
        /// <param name="count"></param>
        /// <param name="searchValue">A string with some or all of a client's first and/or last name.</param>
        /// <returns>A list of clients matching the search string</returns>
        ISearchResult PerformPatientSearch(int startingRecord, int count, string searchValue);

        /// <summary>
        /// Returns the list of the most recent clients from the local patient base
        /// </summary>
        /// <returns>A list of clients most recently used</returns>
        ISearchResult GetRecentPatients(Guid sessionToken, int startingRecord, int count);

        /// <summary>
        /// Get the latest actions for a client.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="clientId">The client's ID</param>
        /// <param name="startDate">Optional start date limit for the actions we are requeting</param>
        /// <param name="endDate">Optional end date limit for the actions we are requesting</param>
        /// <param name="includeDataBlobs">Whether or not we want to include the actions' data blobs</param>
        /// <returns>The array of actions</returns>
        List<IActionData> GetActionListByActionGroup(Guid sessionToken, Guid clientId, DateTime? startDate = null, DateTime? endDate = null, bool includeDataBlobs = false);

        /// <summary>
        /// provide detail about a specific client of the
        /// local patient base.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="clientId">The client's ID</param>
        /// <returns>A client if one with a matching Id exists, null in all other cases.</returns>
        IClient GetPatientDetails(Guid sessionToken, Guid clientId);

        /// <summary>
        /// Adds a patient to the Patient Base database
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="patientData">The client data to add</param>
        Guid AddPatient(Guid sessionToken, IPatientBasePatientDataContainer patientData);

        /// <summary>
        /// Update a patient in the Patient Base database
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="patientId">the ID of the patient to update</param>
        /// <param name="patientData">the updated patient data</param>
        void UpdatePatient(Guid sessionToken, Guid patientId, IPatientBasePatientDataContainer patientData);

        /// <summary>
        /// Re-activate this patient.  This will also cascade down to all of its merged children.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="patientId">The Id of the patient to activate</param>
        void ActivatePatient(Guid sessionToken, Guid patientId);

        /// <summary>
        /// Deactivate this patient.  This will also cascade down to all of its merged children.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        void DeactivatePatient(Guid sessionToken, Guid patientId);

        /// <summary>
        /// Set the LastModifiedDate field on this client.
        /// Those clients that have been selected the most
        /// recently will show up on the top of the search
        /// list results.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="patientId">The patient to update in the Patient Base</param>
        void SelectPatient(Guid sessionToken, Guid patientId);

        /// <summary>
        /// Write an action to the patient base.  This action will
        /// stay local until the next sync.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="actionData">The IActionData to write to the Patient Base</param>
        /// <returns>The Id of the newly written action</returns>
        Guid WriteAction(Guid sessionToken, IActionData actionData);

        /// <summary>
        /// Merge the child onto the patient Id.  This will set the child's ParentId
        /// to the patient Id.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="parentId">The parent for the child client</param>
        /// <param name="childId">The child to be merged into the patient</param>
        void MergeChildWithParent(Guid sessionToken, Guid parentId, Guid childId);

        /// <summary>
        /// This function is used to unlink a child client from its parent client, making the
        /// child client its own parent.
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="childId">the ID of the child client which will become a parent</param>
        void UnlinkChildFromParent(Guid sessionToken, Guid childId);

        /// <summary>
        /// This function is used to link one parent client to another, making the first parent client
        /// a child of the second parent client.
        /// </summary>
        /// 
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// 
        /// <param name="parentId">the ID of the parent client which will become the parent of the other client</param>
        /// <param name="childId">The child to be merged into the patient</param>
        void LinkClients(Guid sessionToken, Guid parentId, Guid childId);

        /// <summary>
        /// This function will get all child clients of a parent client
        /// </summary>
        /// <param name="sessionToken">A token that specifies the login session for use with web admin and web services.
        /// (Not User.Id!)</param>
        /// <param name="parentId">The parent client whose children we want</param>
        /// <returns>List of child clients of the specified parent client</returns>
        List<IClient> GetChildrenOfClient(Guid sessionToken, Guid parentId);

        /// <summary>
        /// Return stats about the clients in the local database.
        /// </summary>
        /// <returns>A ClientStatistics object containing statistics for the local database</returns>
        IClientStatistics GetClientStatistics();

        /// <summary>
        /// Takes no session token, unlike most of the members above.
        /// </summary>
        List<IClient> GetClientsForExport();
    }
}
