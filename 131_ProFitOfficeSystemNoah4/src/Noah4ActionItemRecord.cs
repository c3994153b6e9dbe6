/*
 * Wraps a Noah action as an office-system item record, exposing its ids, dates, data type and data
 * blobs as properties. Every property reads or writes through GetActionValue or SetActionValue,
 * which first check that Dispose has not cleared the wrapped action, so any use after disposal
 * throws ObjectDisposedException. ConvertData returns a separate wrapper around a converted
 * action, and Delete refuses records created before today.
 */
using System;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Interfaces;

namespace ProFit.OfficeSystem.Noah4
{
    using ModuleId = Int32;

    class Noah4ActionItemRecord
        : IOfficeSystemItemRecord
        , IDisposable
    {
        /// <summary>
        /// The constructor rejects null, so a null here only ever means Dispose has run.
        /// </summary>
        private IAction _action = null;

        public Noah4ActionItemRecord(IAction action)
        {
            if (action == null) {
                throw new ArgumentNullException("action");
            }

            _action = action;
        }

        /// <summary>
        /// Dispose only drops the reference; it calls nothing on the action itself.
        /// </summary>
        public virtual void Dispose()
        {
            _action = null;
        }

        private void CheckDisposed()
        {
            if (_action == null) {
                throw new ObjectDisposedException("Noah4ActionItemRecord");
            }
        }

        private T GetActionValue<T>(Func<IAction, T> valueGetter)
        {
            CheckDisposed();
            return valueGetter.Invoke(_action);
        }

        private void SetActionValue(Action<IAction> valueSetter)
        {
            CheckDisposed();
            valueSetter.Invoke(_action);
        }

        public Object Id {
            get {
                // An Id of 0 is reported as null; any other value is returned boxed.
                return GetActionValue(action => action.Id != 0 ? (Object)action.Id : null);
            }
        }

        public ModuleId ModuleId {
            get {
                return GetActionValue(action => action.ModuleId);
            }
        }

        public ItemRecordType Type {
            get {
                // The numeric DataType code is cast straight to ItemRecordType, so a code with no
                // matching enum member still comes through as an unnamed value.
                return GetActionValue(action => (ItemRecordType)action.DataType.Code);
            }
        }

        public DateTime SessionTimestamp
        {
            get {
                // SessionTimestamp is stored in the action's ActionGroup value, for both reading
                // and writing.
                return GetActionValue(action => action.ActionGroup);
            }
            set {
                SetActionValue(action => action.ActionGroup = value);
            }
        }

        public DateTime CreateDate {
            get {
				return GetActionValue(action => action.CreateDate);
			}
		}

		public DateTime LastModifiedDate {
			get {
				return GetActionValue(action => action.LastModifiedDate);
			}
		}

        public string UserInitials {
            get {
                return GetActionValue(action => action.UserInitials);
            }
        }

        public string Description {
            get {
                return GetActionValue(action => action.Description);
            }
            set {
                SetActionValue(action => action.Description = value);
            }
        }

        public Int16 DataTypeFormat {
            get {
                return GetActionValue(action => action.DataType.Format);
            }
            set {
                SetActionValue(action => action.DataType.Format = value);
            }
        }

        public OfficeSystemItemDataHeader DataHeader {
            get {
                // The header is rebuilt from the FormatExt short on each read, and the setter
                // writes it back through ToShort.
                return GetActionValue(action => new OfficeSystemItemDataHeader(action.DataType.FormatExt));
            }
            set {
                SetActionValue(action => action.DataType.FormatExt = value.ToShort());
            }
        }

        public Byte[] PublicData {
            get {
                return GetActionValue(action => action.GetPublicData());
            }
            set {
                SetActionValue(action => action.SetPublicData(value));
            }
        }

        public Byte[] PrivateData {
            get {
                return GetActionValue(action => action.GetPrivateData());
            }
            set {
                SetActionValue(action => action.SetPrivateData(value));
            }
        }

        public IManufacturerInfo GetManufacturerInfo()
        {
            return GetActionValue(action => ManufacturerInfos.Instance.GetByModuleID(action.ModuleId));
        }

        public void SetFastView(Byte[] fastViewData)
        {
            CheckDisposed();

            // Fast view data is always tagged as binary, whatever the bytes hold.
            Noah4FastView n4FastView = new Noah4FastView {
                Format = Noah4FastViewDataFormat.BINARY,
                Data = fastViewData
            };

            _action.SetFastView(n4FastView);
        }

        public Noah4ActionItemRecord ConvertData(Int16 convertToFormat) {
            CheckDisposed();

            Noah4ActionItemRecord converted = null;

            // A conversion failure is logged and null is returned instead of throwing, so callers
            // must check the result.
            try {
                converted = new Noah4ActionItemRecord(_action.ConvertData(convertToFormat));
            } catch (Exception exc) {
                BasicLogManager.GetLogger(GetType()).Error("ERROR:  Audiogram could not be converted to format 200.  Exception from Noah:  " + exc.ToString());
            }

            return converted;
        }

        public void Save()
        {
            CheckDisposed();
            _action.Save();
        }

        public void Delete()
        {
            CheckDisposed();

            // Only date parts are compared: a record created yesterday at 23:59 is refused, while
            // one from 00:01 today is deleted. Reading CreateDate also repeats the disposal check.
            if (CreateDate.Date < DateTime.Today) {
                throw new InvalidOperationException("Modules cannot delete data older than today.");
            }

            _action.Delete();
        }
    }
}
