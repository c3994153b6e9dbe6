using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Class that implement the common max stable gain calculations that is the same across all system settings
    /// </summary>
    internal abstract class MaxStableGainDataProviderFeatureTemplateBase : IMaxStableGainDataProviderFeatureTemplate
    {
        #region Constructor/Destructor
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="maxStableGainDataProvider">The data provider for access to global information
        /// </param>
        protected MaxStableGainDataProviderFeatureTemplateBase(MaxStableGainDataProvider maxStableGainDataProvider)
        {
            // The provider is held for the life of this template, and Dispose unbinds it from the
            // current instrument.
            _MaxStableGainDataProvider = maxStableGainDataProvider;
        }

        #endregion

        #region IMaxStableGainDataProviderFeatureTemplate Members

        /// <summary>
        /// Reset the feature
        /// </summary>
        public virtual void Reset() { }

        /// <summary>
        /// Destroys all the resources used by this class.
        /// </summary>
        public void Dispose()
        {
            // Disposing the template also unbinds the shared provider, so the provider must not be
            // used for the current instrument afterwards.
            _MaxStableGainDataProvider.UnbindFromCurrentInstrument();
        }

        #endregion

        #region Protected Fields

        /// <summary>
        /// instance of the max stable gain data provider class for handling the specifics of platform max stable gain
        /// </summary>
        protected MaxStableGainDataProvider _MaxStableGainDataProvider;

        #endregion

        #region Protected Properties

        /// <summary>
        /// Use platform max stable gain adjusted by the value specified below
        /// </summary>
        protected int _MaxStableGainAdditionalCorrection { get; set; } = 0;

        #endregion
    }
}
