using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Shared.Framework.MVVM
{
    /// <summary>
    /// Adds INotifyDataErrorInfo to the property-change base. Each changed value triggers
    /// ValidateProperty, which records messages through AddError and ClearErrors.
    /// </summary>
    public abstract class BaseNotifyDataErrorInfo : Zenrovio.Shared.Framework.MVVM.BaseNotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Validates the given property; called whenever a property value changes through SetProperty.
        /// </summary>
        protected abstract void ValidateProperty(string propertyName);

        /// <summary>
        /// Gets if this instance has errors.
        /// </summary>
        /// <returns><c>true</c> if this instance has errors; otherwise, <c>false</c>.
        /// </returns>
        public bool HasErrors
        {
            get
            {
                // Every key holds at least one message, because AddError creates a list only in
                // order to add to it. A non-empty map therefore means real errors.
                return _errors.Count != 0;
            }
        }
        // Contains the validation errors for entity properties.
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Occurs when the errors collection changes.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The errors as an IEnumerable.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name asks for entity-level errors. Here that returns every
            // property's messages flattened into one sequence.
            if (string.IsNullOrEmpty(propertyName))
            {
                return _errors.SelectMany(e => e.Value);
            }

            List<string> errorList;
            if (!_errors.TryGetValue(propertyName, out errorList))
            {
                return Enumerable.Empty<string>();
            }

            return errorList;

        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="errorMessage">The error message.</param>
        protected void AddError(string propertyName, string errorMessage)
        {
            List<string> errorList;
            if (!_errors.TryGetValue(propertyName, out errorList))
            {
                errorList = new List<string>();
                _errors[propertyName] = errorList;
            }

            // A duplicate message is ignored and raises no event.
            if (!errorList.Contains(errorMessage))
            {
                errorList.Add(errorMessage);
                RaiseErrorsChanged(propertyName);
            }
        }
        /// <summary>
        /// Clears the errors.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void ClearErrors(string propertyName)
        {
            // Drops all messages for the property at once. ErrorsChanged fires only if there were
            // any.
            if (_errors.Remove(propertyName))
            {
                RaiseErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Raises the errors changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Override of SetPropertyMethod to allow Validation of Data
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="value">The value.</param>
        /// <param name="propertyName">Name of the property.</param>
        protected override bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Validation runs after the base has stored the value and raised PropertyChanged, and
            // only on a real change. Assigning an equal value keeps the old errors.
            bool changed = base.SetProperty<T>(ref storage, value, propertyName);

            if (changed)
            {
                ValidateProperty(propertyName);
            }
            return changed;
        }
    }
}
