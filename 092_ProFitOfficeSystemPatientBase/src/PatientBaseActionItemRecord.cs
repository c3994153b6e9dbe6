using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.Interfaces;
using System;
using System.Linq;

namespace ProFit.OfficeSystem.PatientBase
{
    /// <summary>
    /// Responsible for holding information about the PatientBaseAction.
    /// Based on Sessions it holds common action information.
    /// </summary>
    internal class PatientBaseActionItemRecord : IOfficeSystemItemRecord, IDisposable
    {
        private IAction _action;

        /// <summary>
        /// Adapts an IAction to the item-record interface. Every member throws
        /// ObjectDisposedException after Dispose, because Dispose only drops the reference.
        /// </summary>
        public PatientBaseActionItemRecord(IAction action)
        {
            if(action == null)
            {
                throw new ArgumentNullException("action");
            }

            _action = action;
        }

        public virtual void Dispose()
        {
            _action = null;
        }

        private void CheckDisposed()
        {
            if(_action == null)
            {
                throw new ObjectDisposedException("PatientBaseActionItemRecord");
            }
        }

        #region helper methods
        /// <summary>
        /// Every read goes through here so that use after Dispose fails early rather than with a
        /// NullReferenceException.
        /// </summary>
        private T GetActionValue<T>(Func<IAction, T> valueGetter)
        {
            CheckDisposed();
            return valueGetter(_action);
        }

        private void SetActionValue(Action<IAction> valueSetter)
        {
            CheckDisposed();
            valueSetter(_action);
        }
        #endregion

        #region IOfficeSystemItemRecord
        /// <summary>
        /// Gets the item's Id
        /// </summary>
        public Object Id
        {
            get { return GetActionValue(action => action.Id); }
        }
        
        /// <summary>
        /// Gets the Session type, taken from the action's data type code.
        /// </summary>
        public ItemRecordType Type
        {
            // The data type code is cast straight to ItemRecordType, so codes with no matching
            // enum member pass through as unnamed values.
            get { return GetActionValue(action => (ItemRecordType)action.DataType.Code ); }
        }

        /// <summary>
        /// Gets the item's current createDate. This is not supported in Office system, so the
        /// SessionTimestamp is stored in the Action's ActionGroup
        /// </summary>
        public DateTime SessionTimestamp
        {
            get { return GetActionValue(action => action.ActionGroup); }
            // SessionTimestamp is stored in ActionGroup, which is also what CreateDate returns, so
            // setting it changes CreateDate too.
            set { SetActionValue(action => action.ActionGroup = value); }
        }

        /// <summary>
        /// Gets the item's createDate
        /// </summary>
        public DateTime CreateDate
        {
            get { return GetActionValue(action => action.CreateDate); }
        }

        /// <summary>
        /// Gets the item's lastModifiedDate
        /// </summary>
        public DateTime LastModifiedDate
        {
            get { return GetActionValue(action => action.LastModifiedDate); }
        }

        /// <summary>
        /// Maps to an amalgam of the actions last modified by user's FirstName and LastName.
        /// </summary>
        public string UserInitials
        {
            get { return GetActionValue(action => action.UserInitials); }
        }

        /// <summary>
        /// Get the action's Description.
        /// </summary>
        public string Description
        {
            get { return GetActionValue(action => action.Description); }
            set { SetActionValue(action => action.Description = value); }
        }
        
       /**
        * Gets the action's dataType.format value.
        */
        public Int16 DataTypeFormat
        {
            get { return GetActionValue(action => action.DataType.Format); }
            // This mutates the shared DataType object, so other holders of the same instance see
            // the change.
            set { SetActionValue(action => action.DataType.Format = value); }
        }
        
        /**
         * Get the action's dataType.formatExt value.
         */
        public OfficeSystemItemDataHeader DataHeader
        {
            get { return GetActionValue(action => new OfficeSystemItemDataHeader(action.DataType.FormatExt)); }
            // The header is packed into the short FormatExt, and each get builds a new header from
            // it. Changes to a returned header therefore do nothing until they are assigned back.
            set { SetActionValue(action => action.DataType.FormatExt = value.ToShort()); }
        }

        /// <summary>
        /// Get the action's publicData.
        /// </summary>
        public Byte[] PublicData
        {
            // This can trigger a blocking database load when the action was created without blobs.
            get { return GetActionValue(action => action.GetPublicData()); }
            set { SetActionValue(action => action.SetPublicData(value)); }
        }

        /// <summary>
        /// Getter / Setter for the Action's PrivateData
        /// </summary>
        public Byte[] PrivateData 
        {
            get { return GetActionValue(action => action.GetPrivateData()); }
            set { SetActionValue(action => action.SetPrivateData(value)); }
        }
        #endregion

        /// <summary>
        /// Returns the IManufacturerInfo for this record.
        /// </summary>
        /// <returns>A ManufacturerInfo.</returns>
        public IManufacturerInfo GetManufacturerInfo()
        {
            // The lookup is by the action's ModuleId, which stays unset until the first save for
            // new actions.
            return GetActionValue(action => ManufacturerInfos.Instance.GetByModuleID(action.ModuleId));
        }

        /// <summary>
        /// Unsupported in Office System.
        /// </summary>
        /// <param name="fastViewData"></param>
        public void SetFastView(byte[] fastViewData)
        {
            // This always throws; callers must not rely on fast-view data.
            throw new NotSupportedException("SetFastView not supported by Office System");
        }

        /// <summary>
        /// Save the underlying action
        /// </summary>
        public void Save()
        {
            CheckDisposed();
            _action.Save();
        }

        /// <summary>
        /// Delete the underlying action
        /// </summary>
        public void Delete()
        {
            CheckDisposed();
            // For PatientBaseAction this throws NotSupportedException.
            _action.Delete();
        }
    }
}
