using System;
using JetBrains.Annotations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// This is the MarketedHearingAidController. What is a marketed hearing aid and how is it different from 
    /// HearingAidController it wraps? All marketed hearing aids are also typically hearing aids (though 
    /// maybe it is possible to imagine a marketed hearing aid that is not a hearing aid). For example, 
    /// this could be a hearing aid product being marketed. This is important in that it enables applications
    /// that are built for a specific market to ask and do things that are relevant to that products market.
    /// This keeps a LOT of complexity out of the actual HearingAidController that is used professionally,
    /// and leaves it clean and simple. If we took complexity that is irrelevent to everyone but one product
    /// in particular and added it to the current controller, it would cause a lot of confusion.
    /// </summary>
    public class MarketedHearingAidController : IMarketedHearingAidController
    {
        /// <summary>
        /// The provider decides when the wrapped controller is built. Every access goes through
        /// HearingAidController.
        /// </summary>
        private IHearingAidControllerProvider _hacProvider;
        private IMarketedHearingAidConfigurationKey _marketedHearingAidConfigurationKey;

        /// <summary>
        /// Reading HearingAidController here asks the provider for the controller during
        /// construction. A null controller throws before the key is checked.
        /// </summary>
        public MarketedHearingAidController(IHearingAidControllerProvider hearingAidControllerProvider, IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey, [CanBeNull] Logger logger = null)
        {
            _hacProvider = hearingAidControllerProvider.ThrowIfNull(nameof(hearingAidControllerProvider));
            HearingAidController.ThrowIfNull(nameof(HearingAidController));
            // The virtual hearing aid may be absent, for example in a recovery attempt after a
            // failed firmware update. In that case the key is never refreshed after construction.
            if (HearingAidController.VirtualHearingAid != null)
            {
                HearingAidController.VirtualHearingAid.HearingAidConfigurationChangeComplete += VirtualHearingAidOnHearingAidConfigurationChangeComplete;
            }
            else
            {
                logger?.Warn(nameof(MarketedHearingAidController), $"VirtualHearingAid is null. That is fine if this is a recovery attempt from a failed firmware update.\n" +
                                                               "If caused by another reason this may cause issues properly updating the aid's information.", null);
            }
            // The key is stored after the subscription. A null key throws, but the handler has
            // already been attached by then.
            _marketedHearingAidConfigurationKey = marketedHearingAidConfigurationKey.ThrowIfNull(nameof(marketedHearingAidConfigurationKey));
        }

        /// <summary>
        /// Important to know that HearingAidController is kind of...well its a bit of a lie.  Not consistently used, but eventually leads to structs being
        /// passed from interface to interface (mostly Feature interfaces) and for that reason this is commonly used, where the class or locations of use
        /// use this as just a "struct like" class (perhaps without actually being one).
        /// </summary>
        public IHearingAidController HearingAidController => _hacProvider.GetHearingAidController;
       
        /// <summary>
        /// Represents the HACID, aka the Hearing Aid Configuration Key.  This uniquely indicates the specific product and its loaded MDA.
        /// This is used to fill in certain details when reading contexts for the Firmware Control.  Mostly, the Firmware Control matches 
        /// against the device it is attached to to ensure it can operate appropriately.
        /// </summary>
        public IMarketedHearingAidConfigurationKey MarketedHearingAidConfigurationKey => _marketedHearingAidConfigurationKey;

        /// <summary>
        /// Replaces the stored key with a fresh read from the device after a configuration change.
        /// It assumes the firmware control still has IHearingAidConfigurationAccess; otherwise the
        /// chained call throws. A controller with no device (made from a saved fitting) takes the
        /// key of the marketed configuration the change put in place.
        /// </summary>
        private void VirtualHearingAidOnHearingAidConfigurationChangeComplete(object sender, EventArgs e)
        {
            if (this.HearingAidController.FirmwareControl == null &&
                this.HearingAidController.VirtualHearingAid.HearingAidConfiguration is IMarketedHearingAidConfiguration changedConfiguration)
            {
                _marketedHearingAidConfigurationKey = changedConfiguration.ToMarketedHearingAidConfigurationKey();
                return;
            }

            _marketedHearingAidConfigurationKey = this.HearingAidController.FirmwareControl
                                                      .GetComponent<IHearingAidConfigurationAccess>()
                                                      .ReadHearingAidConfigurationKey();
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes before disposing the wrapped controller. This keeps the handler from being
        /// reached through a disposed controller and lets the wrapper be collected.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Accessing HearingAidController goes through the provider, so disposing can
                // itself cause the controller to be obtained.
                if (HearingAidController.VirtualHearingAid != null)
                {
                    HearingAidController.VirtualHearingAid.HearingAidConfigurationChangeComplete -= VirtualHearingAidOnHearingAidConfigurationChangeComplete;
                }

                HearingAidController?.Dispose();

            }
        }
        #endregion
    }


}
