namespace ProFit.OfficeSystem.PatientBase
{
    using System;
    using System.Globalization;
    using System.Linq;
    using ProFit.OfficeSystem;
    using ProFit.OfficeSystem.Interfaces;
    using MineDex.OfficeSystem.Noah3Compatibility;
    using IPatientBase = ProFit.OfficeSystem.PatientBase.Common.IAction;

    /// <summary>
    /// The ActionWrapper uses the Adapter pattern to convert the existing Action and IActionWrapper to
    /// a IPatientBaseActionWrapper.
    /// </summary>
    internal class ActionWrapper : IActionWrapper, IDisposable
    {
        #region Constants

        /// <summary>
        /// Action Patient Base Action text.
        /// </summary>
        private const string ACTION = "action";

        /// <summary>
        /// Text for the setter exception.
        /// </summary>
        private const string SETTER_ERROR_TEXT = "An Error occurred while setting the {0} property of the cloud Action.";

        /// <summary>
        /// Description Constant.
        /// </summary>
        private const string DESCRIPTION = "Description";

        /// <summary>
        /// PublicData Constant.
        /// </summary>
        private const string PUBLIC_DATA = "PublicData";

        /// <summary>
        /// PrivateData Constant.
        /// </summary>
        private const string PRIVATE_DATA = "PrivateData";

        /// <summary>
        /// CreateDate Constant.
        /// </summary>
        private const string CREATE_DATE = "CreateDate";

        #endregion // Constants

        #region Field Members

        /// <summary>
        /// The patient base action wrapper adaptee.
        /// </summary>
        private IPatientBase _patientBaseAction;

        #endregion // Field Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionWrapper"/> class. 
        /// Adapt the action passed in to an actionWrapper.
        /// </summary>
        /// <param name="action">PatientBase Action to be Adapted to ActionWrapper.</param>
        protected ActionWrapper(IPatientBase action)
        {
            // Check the parameters
            if ((action == null) || (action.IsSet() == false))
            {
                // An action that exists but is not set is rejected as if it were null, so every
                // wrapper starts with a set action; the member guards below only matter after
                // Dispose.
                throw new ArgumentNullException(ActionWrapper.ACTION);
            }

            // Held by reference, so changes made through the wrapper act on the caller's action
            // instance.
            this._patientBaseAction = action;
        }

        #endregion Constructors

        #region IActionWrapper methods

        /// <summary>
        /// Dispose IActionWrapper.
        /// </summary>
        public virtual void Dispose()
        {
            // If the wrapper hasn't been destroyed already
            if (this._patientBaseAction != null)
            {
                // Cleanup
                this._patientBaseAction = null;
            }
        }

        #endregion IActionWrapper methods

        #region Methods

        /// <summary>
        /// This will do the actual data conversion of the Code element of the action.
        /// </summary>
        /// <param name="convertToFormat">The format to convert to.</param>
        /// <returns>ActionWrapper representing the converted data.</returns>
        public ActionWrapper ConvertData(short convertToFormat)
        {
            // Throws NullReferenceException rather than returning null when this wrapper is
            // disposed or its action is not set, so the null check below only catches an adapted
            // object that is not an IPatientBase.
            IPatientBase patientBasePersistenceAction = this.OriginalAction as IPatientBase;

            if (patientBasePersistenceAction == null || patientBasePersistenceAction.IsSet() == false)
            {
                // A missing or unset action yields null, the same result as a failed conversion,
                // so callers must treat null as "nothing converted".
                return null;
            }

            ActionWrapper convertedAction = null;
            // Any exception from ConvertData or from the constructor is swallowed and null is
            // returned, so one bad action does not abort a batch conversion.
            try
            {
                // The constructor rejects a null or unset result with ArgumentNullException; the
                // catch below turns that into a null return as well.
                convertedAction = new ActionWrapper(patientBasePersistenceAction.ConvertData(convertToFormat));
            }
            catch
            {
                // Don't stop the conversion if there is an issue with a a single action...
            }

            return convertedAction;
        }

        /// <summary>
        /// Property to get/set the Format type of this action.
        /// </summary>
        public short DataTypeFormat
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    // Every accessor repeats the null and IsSet guard and throws
                    // NullReferenceException, so reads after Dispose fail at once instead of
                    // touching a cleared field.
                    return this._patientBaseAction.DataType.Format;
                }

                throw new NullReferenceException();
            }

            set
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    this._patientBaseAction.DataType.Format = value;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Property to get/set the Code type of this action.
        /// </summary>
        public Noah3DataTypeCode DataTypeCode
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    // The stored short is cast straight to Noah3DataTypeCode with no range check,
                    // so a code outside the enum comes back as an undefined enum value.
                    return (Noah3DataTypeCode)this._patientBaseAction.DataType.Code;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }

            set
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    // Stored as short, so enum values must fit in a short to round-trip through
                    // this property.
                    this._patientBaseAction.DataType.Code = (short)value;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Gets the User Initials of the person who last modified or created this action.
        /// </summary>
        public string UserInitials
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.UserInitials;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Description Property.
        /// </summary>
        public string Description
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.Description;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }

            set
            {
                try
                {
                    // The guard sits inside the try, so an exception from IsSet is also wrapped as
                    // a setter error for this property.
                    if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                    {
                        this._patientBaseAction.Description = value;
                        // Returns early so the NullReferenceException below is reached only when
                        // there is no set action.
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Failures from the underlying setter are rethrown as OfficeSystemException
                    // naming the property, with the original kept as the inner exception.
                    throw this.CreateException(ActionWrapper.DESCRIPTION, exception);
                }

                // Reached only when the guard fails; this NullReferenceException is thrown outside
                // the try, so it is not wrapped.
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Gets last date time.
        /// </summary>
        public DateTime LastModifiedDate
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.LastModifiedDate;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Gets create date.
        /// </summary>
        public DateTime CreateDate
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.CreateDate;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Gets or sets action group number.
        /// </summary>
        public DateTime ActionGroup
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.ActionGroup;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
            
            set
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    this._patientBaseAction.ActionGroup = value;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Gets or sets public data.
        /// </summary>
        public byte[] PublicData
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.GetPublicData();
                }
                else
                {
                    throw new NullReferenceException();
                }
            }

            set
            {
                // A null value is stored as an empty array, so reading back after setting null
                // gives a zero-length array, not null.
                byte[] content = value ?? new byte[0];
                try
                {
                    if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                    {
                        this._patientBaseAction.SetPublicData(content);
                        return;
                    }
                }
                catch (Exception exception)
                {
                    throw this.CreateException(ActionWrapper.PUBLIC_DATA, exception);
                }

                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Gets or sets private data.
        /// </summary>
        public byte[] PrivateData
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.GetPrivateData();
                }
                else
                {
                    throw new NullReferenceException();
                }
            }

            set
            {
                // Null is normalised to an empty array here as well, matching PublicData.
                byte[] content = value ?? new byte[0];
                try
                {
                    // Unlike the other setters there is no else branch, so with no set action this
                    // setter does nothing and raises no error.
                    if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                    {
                        this._patientBaseAction.SetPrivateData(content);
                    }
                }
                catch (Exception exception)
                {
                    throw this.CreateException(ActionWrapper.PRIVATE_DATA, exception);
                }
            }
        }

        /// <summary>
        /// Gets original adapted PatientBase action object.
        /// </summary>
        public object OriginalAction
        {
            get
            {
                // Return the original action
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Gets original action Id.
        /// </summary>
        public object OriginalActionId
        {
            get
            {
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.PersistenceID;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
        }

        /// <summary>
        /// Add a reference to the action passed in.
        /// </summary>
        /// <param name="action">wrappered action to attach a reference to.</param>
        public void AddReferencedAction(IActionWrapper action)
        {
        }

        /// <summary>
        /// Get the manufacturer info for this action.
        /// </summary>
        /// <returns>IManufacturerInfo object populated from this action.</returns>
        public IManufacturerInfo GetManufacturerInfo()
        {
            if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
            {
                // Works from the adapted action, so the result depends only on that action's
                // current data.
                return PatientBaseRoot.GetManufacturerInfo(this._patientBaseAction);
            }
            else
            {
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Delete this action.
        /// </summary>
        public void Delete()
        {
            if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
            {
                // Returns normally after deleting; this wrapper still holds the action.
                this._patientBaseAction.Delete();
            }
            else
            {
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Creates a new instance of Action.
        /// </summary>
        /// <param name="item">persistable item.</param>
        /// <returns>action wrapper.</returns>
        public static IActionWrapper CreateNew(OfficeSystemItem item)
        {
            PatientBaseDataTypeWrapper dataTypeWrapper = new PatientBaseDataTypeWrapper();
            // New actions start with data type code 1; the format is left at the wrapper's
            // default.
            dataTypeWrapper.Code = 1;

            IPatientBase action = new PatientBaseActionWrapper();
            action.DataType = dataTypeWrapper;
            // Both dates come from separate DateTime.Now calls, so they can differ by a few ticks.
            item.SetCreateDate(DateTime.Now);
            item.SetLastModifiedDate(DateTime.Now);
            // The initials come from the fresh action object, so they are whatever that object
            // supplies by default.
            item.SetUserInitials(action.UserInitials);

            // Wrap returns null when the new action reports IsSet false, so CreateNew can return
            // null.
            IActionWrapper wrapper = ActionWrapper.Wrap(action);
            if (wrapper != null)
            {
                // Only clears the local variable; the wrapper keeps its own reference to the
                // action.
                action = null;
            }

            return wrapper;
        }

        /// <summary>
        /// Wrap Action to an IActionWrapper, return an IActionWrapper.
        /// </summary>
        /// <param name="action">Action to wrap around.</param>
        /// <returns>An IActionWrapper object.</returns>
        public static IActionWrapper Wrap(object action)
        {
            IActionWrapper actionWrap = null;

            // Check to see what type of action item that was passed in
            IPatientBase patientBaseAction = action as IPatientBase;
            // Tried first so a patient base action is always adapted, even if the same object also
            // implements IActionWrapper.
            if ((patientBaseAction != null) && (patientBaseAction.IsSet()))
            {
                actionWrap = new ActionWrapper(patientBaseAction);
            }

            // If we successfully wrapped the object
            if (actionWrap != null)
            {
                return actionWrap;
            }

            // An object that is already an IActionWrapper is returned as is, with no new wrapper.
            actionWrap = action as IActionWrapper;
            if (actionWrap != null)
            {
                // Return the action that was passed in
                return actionWrap;
            }

            // Any other input, including null or an unset action, gives null rather than an
            // exception.
            return null;
        }

        #endregion // Methods

        #region Private Methods

        /// <summary>
        /// Create a new Cloud Office System Exception.
        /// </summary>
        /// <param name="paramName">Parameter that triggered the exception.</param>
        /// <param name="innerException">Inner Exception to wrap.</param>
        /// <returns>OfficeSystemException.</returns>
        private Exception CreateException(string paramName, Exception innerException)
        {
            // InvariantCulture keeps the message text the same whatever the user's locale.
            string errorText = string.Format(CultureInfo.InvariantCulture, SETTER_ERROR_TEXT, paramName);

            Exception exception;
            // Both branches build the same message; the inner exception is attached only when one
            // is given.
            if (innerException == null)
            {
                exception = new OfficeSystemException(errorText);
            }
            else
            {
                exception = new OfficeSystemException(errorText, innerException);
            }

            return exception;
        }

        #endregion // Private Methods

        #region IActionWrapper Interface Not

        /// <summary>
        /// Gets or sets Date/Time this action was created.
        /// </summary>
        DateTime IActionWrapper.CreateDate
        {
            get 
            {
                // This is get only. Don't call setter
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    // Same guard as the public CreateDate, so the interface and class views read
                    // the same value.
                    return this._patientBaseAction.CreateDate;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }

            // Dates come from the stored action, so setting them through the interface always
            // throws NotSupportedException.
            set
            {
                // This is get only. Don't call setter
                throw new NotSupportedException("CreateDate.Set not supported in Cloud Office System");
            }
        }

        /// <summary>
        /// Gets or sets Last Updated Date/Time.
        /// </summary>
        DateTime IActionWrapper.LastModifiedDate
        {
            get 
            { 
                if (this._patientBaseAction != null && this._patientBaseAction.IsSet())
                {
                    return this._patientBaseAction.LastModifiedDate;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }

            // Rejected for the same reason as the CreateDate setter; the stored action owns this
            // value.
            set 
            {
                // This is get only. Don't call setter
                throw new NotSupportedException("LastModifiedDate.Set not supported in Cloud Office System");
            }
        }

        /// <summary>
        /// Forcibly Set FastView data forcibly overwriting any cached values or overwriting data already stored.
        /// Can be dangerous if used incorrectly.
        /// </summary>
        /// <param name="fastViewData">FastView data to Set.</param>
        public void SetFastView(byte[] fastViewData)
        {
            // Always throws, so callers of the interface must not rely on SetFastView with this
            // wrapper.
            throw new System.NotSupportedException("SetFastView is not supported in Cloud Office System.");
        }

        /// <summary>
        /// Cast with "as" and no guard: after Dispose, or when the adapted action is another
        /// IPatientBase type, the call throws NullReferenceException.
        /// </summary>
        public void Save()
        {
            (this._patientBaseAction as PatientBaseActionWrapper).Save();
        }
        #endregion // IActionWrapper Interface Not
    }
}
