/*
 * Represents one stored patient action whose private and public data blobs may be loaded lazily.
 * CreateAction either copies fields from action data, decoding the base64 blobs when they are
 * included, or starts an empty action with only a data type. When the blobs were left out, the
 * first get or set of either blob calls GetActionWithBlobData and caches both results. Save sends
 * the action to the API, stamps the modification time and user name locally, and adopts the
 * returned id only for a new action.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using System;
using System.Globalization;

namespace ProFit.OfficeSystem.PatientBase
{
    public class PatientBaseAction : IPatientBaseAction
    {
        public Guid Id { get; private set; } = Guid.Empty;

        private IPatientBaseAPI _patientBaseApi;
        private byte[] _privateData;
        private byte[] _publicData;
        /// <summary>
        /// True only while the blobs still have to be loaded from the API; it is read and cleared
        /// under _fetchLock.
        /// </summary>
        private bool _needsFetch;
        private readonly object _fetchLock = new object();
        private Guid _patientId = Guid.Empty;

        private PatientBaseAction(IPatientBaseAPI patientBaseApi, Guid patientId)
        {
            _patientBaseApi = patientBaseApi;
            _patientId = patientId;
        }

        public static IPatientBaseAction CreateAction(IPatientBaseAPI patientBaseApi, Guid patientId, IActionData actionData, bool actionDataIncludesBlobs)
        {
            PatientBaseAction returnAction = new PatientBaseAction(patientBaseApi, patientId);
            returnAction.ActionGroup = actionData.ActionGroup;
            returnAction.DataType = PatientBaseDataType.CreateDataType((short)actionData.DataTypeCode, actionData.DataTypeFormat, actionData.DataTypeFormatExt);
            returnAction.Description = actionData.Description;
            returnAction.SerialNumber = actionData.SerialNumber;
            // Set before the setters below run, so when blobs are included their FetchBlobs calls
            // return at once instead of querying the API.
            returnAction._needsFetch = !actionDataIncludesBlobs;
            if (!returnAction._needsFetch)
            {
                // Empty or whitespace strings become null rather than an empty array; other values
                // are decoded from base64.
                returnAction.SetPrivateData(String.IsNullOrWhiteSpace(actionData.PrivateData) ? null : Convert.FromBase64String(actionData.PrivateData));
                returnAction.SetPublicData(String.IsNullOrWhiteSpace(actionData.PublicData) ? null : Convert.FromBase64String(actionData.PublicData));
            }
            returnAction.ModuleId = actionData.ModuleId;
            returnAction.Id = actionData.Id;
            returnAction.LastModifiedDate = actionData.LastModifiedDate;
            // Joins first and last name with one space, formatted with the invariant culture; for
            // example, first "A" and last "B" give "A B".
            returnAction.UserInitials = String.Format(CultureInfo.InvariantCulture, "{0} {1}", actionData.LastModifiedBy.FirstName, actionData.LastModifiedBy.LastName);
            return returnAction;
        }

        /// <summary>
        /// Builds a new, unsaved action: Id stays empty, so Save later takes ModuleId from launch
        /// info, and the blobs start null with no fetch pending.
        /// </summary>
        public static IPatientBaseAction CreateAction(IPatientBaseAPI patientBaseApi, Guid patientId,IPatientBaseDataType dataType)
        {
            PatientBaseAction returnAction = new PatientBaseAction(patientBaseApi, patientId);
            returnAction.DataType = dataType;
            return returnAction;
        }

        public Guid PatientId
        {
            get
            {
                return _patientId;
            }
        }

        public DateTime ActionGroup { get; set; }

        public DateTime CreateDate
        {
            get { return ActionGroup; }
        }

        public IPatientBaseDataType DataType { get; set; }

        public void Delete()
        {
            throw new NotSupportedException();
        }

        public string Description { get; set; }

        public byte[] GetPrivateData()
        {
            FetchBlobs();
            return _privateData;
        }

        public byte[] GetPublicData()
        {
            FetchBlobs();
            return _publicData;
        }

        public DateTime LastModifiedDate { get; private set; }

        public int ModuleId { get; set; }

        public void Save()
        {
            // Only a new action gets ModuleId from the current launch info; a saved action keeps
            // its own.
            if(Id == Guid.Empty)
            {
                ModuleId = _patientBaseApi.GetLaunchInfo().ModuleId;
            }

            Guid newId = _patientBaseApi.SaveAction(this);
            // The date and user are set locally after the save rather than read back from the
            // store.
            LastModifiedDate = DateTime.UtcNow;
            UserInitials = String.Format(CultureInfo.InvariantCulture, "{0} {1}", _patientBaseApi.CurrentUser.FirstName, _patientBaseApi.CurrentUser.LastName);
            // The id returned by SaveAction is adopted only on the first save; later saves keep
            // the existing Id.
            if (Id == Guid.Empty)
            {
                Id = newId;
            }
        }

        public string SerialNumber { get; set; }

        public void SetPrivateData(byte[] data)
        {
            // Loading first ensures that a pending fetch cannot later overwrite the value set
            // here.
            FetchBlobs();
            _privateData = data;
        }

        public void SetPublicData(byte[] data)
        {
            FetchBlobs();
            _publicData = data;
        }

        public string Side { get; set; }

        public string UserInitials { get; private set; }

        private void FetchBlobs()
        {
            // Checks the flag under the lock but calls the API outside it, so the lock is not held
            // during the fetch. Two threads may both fetch, and the second check keeps only the
            // first result.
            lock (_fetchLock)
            {
                if (!_needsFetch)
                {
                    return;
                }
            }
            IPatientBaseAction actionWithBlobs = _patientBaseApi.GetActionWithBlobData(this);
            lock (_fetchLock)
            {
                if (_needsFetch)
                {
                    // A null result from the API leaves both blobs null and still marks them as
                    // loaded.
                    _privateData = actionWithBlobs?.GetPrivateData();
                    _publicData = actionWithBlobs?.GetPublicData();
                    _needsFetch = false;
                }
            }
        }
    }
}
