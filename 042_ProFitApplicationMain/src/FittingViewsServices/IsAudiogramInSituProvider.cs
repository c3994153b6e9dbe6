namespace ProFit.Application.Main.FittingViewsServices
{
    using System.ComponentModel.Composition;

    using PRINOZO.Common.ComponentFramework.Data;

    using ProFit.Application.FittingViews;
    using ProFit.Framework.Components;

    /// <summary>
    /// NonShared creates a new provider for each import; its controller is set by property import,
    /// so it is null until composition is done.
    /// </summary>
    [Export(typeof(IIsAudiogramInSituProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IsAudiogramInSituProvider : IIsAudiogramInSituProvider
    {
        /// <summary>
        /// Gets or sets an implementation of IFittingController which determines whether the
        /// Audiogram is in situ or not.
        /// </summary>
        [Import]
        public ProFitFittingController FittingController { get; set; }

        /// <summary>
        /// Implementation of IIsAudiogramInSituProvider.
        /// </summary>
        /// <param name="side">Side</param>
        /// <returns>Boolean indicating whether the audiogram is in situ or not</returns>
        public bool IsAudiogramInSitu(FittingSide side)
        {
            // Maps the fitting side to a single ear, using Both as the fallback argument, before
            // asking the data manager.
            var ear = side.ForceMonaural(Side.Both);
            return this.FittingController.Model.FittingDataManager.GetIsAudiogramInSitu(ear);
        }
    }
}
