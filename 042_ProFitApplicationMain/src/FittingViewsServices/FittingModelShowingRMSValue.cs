namespace ProFit.Application.Main.FittingViewsServices
{
    using System;
    using System.ComponentModel.Composition;

    using ProFit.Application.FittingViews;
    using ProFit.Application.MVC;

    /// <summary>
    /// NonShared gives each importer its own wrapper; all of them read the same fitting model.
    /// </summary>
    [Export(typeof(IShowingRMSValue))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FittingModelShowingRMSValue : IShowingRMSValue
    {
        private FittingModel _FittingModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingModelShowingRMSValue"/> class.
        /// </summary>
        [ImportingConstructor]
        public FittingModelShowingRMSValue(ProFitFittingController fittingController)
        {
            this._FittingModel = fittingController.Model;
        }

        /// <summary>
        /// Gets a value indicating whether the RMS value is currently being shown.
        /// </summary>
        public bool ShowingRMSValue
        {
            get
            {
                // Forwards to the model on each read, so no cached value can go stale.
                return this._FittingModel.ShowRMSValue;
            }
        }

        /// <summary>
        /// Raised when the ShowingRMSValue property changes.
        /// </summary>
        public event EventHandler ShowingRMSValueChanged
        {
            // Handlers are attached directly to the model's event, so the model holds them even
            // after this wrapper is no longer used.
            add { this._FittingModel.ShowRMSValueChanged += value; }
            remove { this._FittingModel.ShowRMSValueChanged -= value; }
        }
    }
}
