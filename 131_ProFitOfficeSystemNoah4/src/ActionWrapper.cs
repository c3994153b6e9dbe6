/*
 * Adapts a Noah 4 IAction from the Himsa module API to the IActionWrapper interface used by the
 * office system. Instances come from Wrap for existing actions, from CreateNew for a fresh action
 * whose data type code is 1, or from ConvertData for a copy in another data format. Nearly every
 * member first checks that the held action exists and reports IsSet, and throws
 * NullReferenceException otherwise. Setter failures raised by Noah are rewrapped through
 * CreateException as OfficeSystemException naming the property. Dispose drops the held action,
 * after which the guarded members throw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Security;
using System.Windows.Markup;

using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Noah3Compatibility;
using ProFit.OfficeSystem.Noah3Compatibility.Implementations;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.ItemBrokers;

using Himsa.Noah.Modules;
using Himsa.Noah.Registration;

using System.ComponentModel; // for CancelEventArgs
using System.Collections.ObjectModel; // for ObservableCollection
using System.Globalization;


using ProFit.OfficeSystem.Noah4.DataTypes;
using ProFit.OfficeSystem.Noah4.DataTypes.FaceType;
using ProFit.OfficeSystem.Noah4.DataTypes.Feedback;
using ProFit.OfficeSystem.Noah4.DataTypes.Myotone;

using ProFit.Framework.Components;
using FrameworkComponentCategory = ProFit.Framework.Components.ComponentCategory;

namespace ProFit.OfficeSystem.Noah4
{
#pragma warning disable 1591
    internal class ActionWrapper : IActionWrapper, IDisposable
    {
        private const string ACTION = "action";
        /// <summary>
        /// Format template filled by CreateException: {0} takes the property name and {1} the
        /// runtime type name of the wrapper.
        /// </summary>
        private const string SETTER_ERROR_TEXT = "An Error occurred while setting the {0} property of the NOAH4 {1} Action.";

        private const string DESCRIPTION = "Description";
        private const string PUBLIC_DATA = "PublicData";
        private const string PRIVATE_DATA = "PrivateData";
        private const string CREATE_DATE = "CreateDate";

        /// <summary>
        /// The wrapped Noah action; it is set once by the constructor and cleared only by Dispose.
        /// </summary>
        private IAction _noah4Action;

        #region constructors
        /// <summary>
        /// Protected, so outside code obtains instances through the static Wrap and CreateNew
        /// factories or through ConvertData; an unset action is rejected here, so a new wrapper
        /// always starts out holding a usable action.
        /// </summary>
        protected ActionWrapper(IAction action)
        {
            if (action == null || action.IsSet() == false)
            {
                throw new ArgumentNullException(ACTION);
            }
            else
            {
                _noah4Action = action;
            }
        }
        #endregion

        /// <summary>
        /// Asks Noah for the action's data in the given format and wraps the result as a new,
        /// separate wrapper, leaving this one unchanged. If Noah throws, or the converted action is
        /// unset so that the constructor throws, the error is logged and null is returned, so
        /// callers must check for null.
        /// </summary>
        public ActionWrapper ConvertData(short convertToFormat)
        {
            IAction action = this.OriginalAction as IAction;
            if (action == null || action.IsSet() == false)
            {
                return null;
            }

            ActionWrapper wrapper = null;
            try
            {
                wrapper = new ActionWrapper(action.ConvertData(convertToFormat));
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Error("ERROR:  Audiogram could not be converted to format 200.  Exception from Noah:  " + ex.ToString());
            }
            return wrapper;
        }

        #region IActionWrapper Members

        public short DataTypeFormat
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.DataType.Format;
                }
                throw new NullReferenceException();
            }
            set
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    this._noah4Action.DataType.Format = value;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Noah stores the code as a short; it is cast to and from Noah3DataTypeCode without a
        /// range check, so a code with no matching enum member still comes back as its numeric
        /// value.
        /// </summary>
        public Noah3DataTypeCode DataTypeCode
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return (Noah3DataTypeCode)this._noah4Action.DataType.Code;
                }
                throw new NullReferenceException();
            }
            set
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    this._noah4Action.DataType.Code = (short)value;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        public string UserInitials
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.UserInitials;
                }
                throw new NullReferenceException();
            }
        }

        public string Description
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.Description;
                }
                throw new NullReferenceException();
            }
            // Only exceptions raised by Noah while assigning are wrapped as OfficeSystemException;
            // the NullReferenceException for an unset action is thrown after the try block and so
            // reaches the caller unwrapped.
            set
            {
                try
                {
                    if (_noah4Action != null && _noah4Action.IsSet())
                    {
                        this._noah4Action.Description = value;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    throw this.CreateException(DESCRIPTION, ex);
                }
                throw new NullReferenceException();
            }
        }

        public DateTime LastModifiedDate
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.LastModifiedDate;
                }
                throw new NullReferenceException();
            }
        }

        public DateTime CreateDate
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.CreateDate;
                }
                throw new NullReferenceException();
            }
        }

        public DateTime ActionGroup
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.ActionGroup;
                }
                throw new NullReferenceException();
            }
            set
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    this._noah4Action.ActionGroup = value;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        public byte[] PublicData
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.GetPublicData();
                }

                throw new NullReferenceException();
            }
            // A null value is stored as an empty array, so Noah never receives null; Noah failures
            // are wrapped the same way as for Description.
            set
            {
                byte[] tmp = value;

                if (tmp == null)
                {                    
                    tmp = new byte[0];
                }

                try
                {
                    if (this._noah4Action != null && this._noah4Action.IsSet())
                    {
                        this._noah4Action.SetPublicData(tmp);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    throw this.CreateException(PUBLIC_DATA, ex);
                }
                throw new NullReferenceException();
            }
        }

        public byte[] PrivateData
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.GetPrivateData();
                }
                throw new NullReferenceException();
            }
            // The same null-to-empty rule as PublicData applies; here an unset action makes the
            // setter return without storing anything and without throwing.
            set
            {
                byte[] tmp = value;
                if (tmp == null)
                {
                    tmp = new byte[0];
                }

                try
                {
                    if (this._noah4Action != null && this._noah4Action.IsSet())
                    {
                        this._noah4Action.SetPrivateData(tmp);
                    }
                }
                catch (Exception ex)
                {
                    throw this.CreateException(PRIVATE_DATA, ex);
                }
            }
        }

        public void AddReferencedAction(IActionWrapper action)
        {
           
        }

        /// <summary>
        /// Exposes the raw IAction, which ConvertData casts back; like the other members it throws
        /// when the action is unset.
        /// </summary>
        public object OriginalAction
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action;
                }
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Returns Noah's Id boxed as object; this is the same Id that Delete passes to the
        /// parent's Remove.
        /// </summary>
        public object OriginalActionId
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.Id;
                }
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Looks up the manufacturer details through Noah4Root for the held action.
        /// </summary>
        public IManufacturerInfo GetManufacturerInfo()
        {
            if (this._noah4Action != null && this._noah4Action.IsSet())
            {
                return Noah4Root.GetManufacturerInfo(this._noah4Action);
            }
            throw new NullReferenceException();
        }

        /// <summary>
        /// Removes the action from its parent collection by Id.
        /// </summary>
        public void Delete()
        {
            if (this._noah4Action != null && this._noah4Action.IsSet())
            {
                this._noah4Action.Parent.Remove(this._noah4Action.Id);
            }
            else
            {
                throw new NullReferenceException();
            }
        }
        #endregion

        /// <summary>
        /// Builds a new Noah action with data type code 1 and wraps it. The given item, not the
        /// action, receives the current local time as both create and last-modified date, along
        /// with the action's user initials; the wrapper's own date setters throw
        /// NotSupportedException.
        /// </summary>
        public static IActionWrapper CreateNew(OfficeSystemItem item)
        {
            HimsaDataTypeWrapper dataTypeWrapper = new HimsaDataTypeWrapper();
            dataTypeWrapper.Code = 1;

            IAction action = new HimsaActionWrapper();
            action.DataType = dataTypeWrapper;

            // DateTime.Now is read separately for each date, so the create and last-modified
            // values can differ slightly.
            item.SetCreateDate(DateTime.Now);
            item.SetLastModifiedDate(DateTime.Now);
            item.SetUserInitials(action.UserInitials);

            IActionWrapper wrapper = Wrap(action);
            if (wrapper != null)
            {
                action = null;
            }
            return wrapper;
        }

        /// <summary>
        /// Accepts either a raw Noah action or an existing wrapper. A set IAction gets a new
        /// ActionWrapper; an object that is already an IActionWrapper, such as another
        /// ActionWrapper, comes back as the same instance; null, an unset action or any other type
        /// yields null.
        /// </summary>
        public static IActionWrapper Wrap(object action)
        {
            IActionWrapper returnVal = null;
            IAction noah4Action = action as IAction;
            if (noah4Action != null && noah4Action.IsSet())
            {
                returnVal = new ActionWrapper(noah4Action);
            }
            if (returnVal != null)
            {
                return returnVal;
            }

            returnVal = action as IActionWrapper;
            if (returnVal != null)
            {
                return returnVal;
            }

            return null;
        }

        #region Utility Methods
        /// <summary>
        /// Example: a Noah failure while setting Description on an ActionWrapper yields "An Error
        /// occurred while setting the Description property of the NOAH4 ActionWrapper Action." with
        /// Noah's exception as the inner exception; a subclass would put its own type name in place
        /// of ActionWrapper.
        /// </summary>
        private Exception CreateException(string paramName, Exception innerException)
        {
            string errorText = string.Format(CultureInfo.InvariantCulture, SETTER_ERROR_TEXT, paramName, GetType().Name);
            if (null == innerException)
            {
                return new OfficeSystemException(errorText);
            }
            else
            {
                return new OfficeSystemException(errorText, innerException);
            }
        }
        #endregion

        #region IActionWrapper Members
        /// <summary>
        /// Explicit interface implementation: callers holding an IActionWrapper reach this one,
        /// whose setter always throws NotSupportedException, while callers holding the class type
        /// see the read-only public CreateDate. Both getters read the same Noah value.
        /// </summary>
        DateTime IActionWrapper.CreateDate
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.CreateDate;
                }
                throw new NullReferenceException();
            }
            set
            {
                throw new NotSupportedException("CreateDate.Set not supported in Noah4");
            }
        }

        /// <summary>
        /// Same split as CreateDate: through IActionWrapper the setter always throws
        /// NotSupportedException.
        /// </summary>
        DateTime IActionWrapper.LastModifiedDate
        {
            get
            {
                if (this._noah4Action != null && this._noah4Action.IsSet())
                {
                    return this._noah4Action.LastModifiedDate;
                }
                throw new NullReferenceException();
            }
            set
            {
                throw new NotSupportedException("LastModifiedDate.Set not supported in Noah4");
            }
        }

        /// <summary>
        /// Wraps the bytes, passed on unchecked, as a PNG fast view and hands it to Noah. When the
        /// action is unset nothing happens and no exception is thrown, unlike most members here.
        /// </summary>
        public void SetFastView(byte[] fastViewData)
        {
            if (this._noah4Action != null && this._noah4Action.IsSet())
            {
                IFastView fastView = new HimsaFastViewWrapper()
                {
                    Format = Noah4FastViewDataFormat.PNG,
                    Data = fastViewData
                };

                this._noah4Action.SetFastView(fastView);                
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only releases the reference; the Noah action itself is neither disposed nor removed.
        /// Afterwards the guarded members throw NullReferenceException, and SetFastView does
        /// nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (this._noah4Action != null)
            {
                this._noah4Action = null;
            }
        }

        #endregion
    }
}
