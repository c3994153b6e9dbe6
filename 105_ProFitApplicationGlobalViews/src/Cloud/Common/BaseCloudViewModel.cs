/*
 * Base view models for the cloud screens pass the current patient's display text and, in the
 * generic form, a model's changes to bindings, but only while the view model is active. SetActive
 * attaches handlers to the OfficeSystemRoot singleton's PatientChanged event and to the model's
 * PropertyChanged event. SetInactive detaches them in reverse order, so an inactive view model
 * receives no notifications. Derived classes override the string hook to react to model property
 * names.
 */
using System;
using PRINOZO.Common.Extensions.System;
using ProFit.Controls.General.WPF;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Interfaces.Models;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.GlobalViews.Cloud.Common
{
    public abstract class BaseCloudViewModel : ViewModelBase
    {
        private static OfficeSystemRoot OfficeSystemInstance => OfficeSystemRoot.Instance;

        protected BaseCloudViewModel(IIsActive isActive) : base(isActive)
        {
            
        }

        /// <summary>
        /// Shows the current client's IdString when the PatientDisplayShowsPatientIDInsteadOfName
        /// feature is supported, and the FullName otherwise.
        /// </summary>
        public string PatientDisplayName => !UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.PatientDisplayShowsPatientIDInsteadOfName) ? OfficeSystemInstance.CurrentClient.FullName : OfficeSystemInstance.CurrentClient.IdString;

        protected override void SetActive()
        {
            base.SetActive();

            OfficeSystemInstance.PatientChanged += OnCurrentPatientChanged;
            // Raised at once because the patient may have changed while no handler was attached.
            OnPropertyChanged(nameof(PatientDisplayName));
        }

        protected override void SetInactive()
        {
            OfficeSystemInstance.PatientChanged -= OnCurrentPatientChanged;

            base.SetInactive();
        }

        private void OnCurrentPatientChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(PatientDisplayName));
        }
    }

    public abstract class BaseCloudViewModel<T> : BaseCloudViewModel where T : class, IBaseCloudModel
    {
        protected BaseCloudViewModel(T model, IIsActive isActive) : base(isActive)
        {
            Model = model.ThrowIfNull(nameof(model));
        }

        protected T Model { get; }

        protected override void SetActive()
        {
            base.SetActive();

            Model.PropertyChanged += OnModelPropertyChanged;
        }

        protected override void SetInactive()
        {
            Model.PropertyChanged -= OnModelPropertyChanged;

            base.SetInactive();
        }

        protected virtual void OnModelPropertyChanged(string propertyName)
        {
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            OnModelPropertyChanged(eventArgs.PropertyName);
        }
    }
}
