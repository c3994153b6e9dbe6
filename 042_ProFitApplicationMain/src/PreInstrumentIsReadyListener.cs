/*
 * Instrument-ready listener that differs from its base only in how it judges a null instrument.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;

namespace ProFit.Application.Main
{
    class PreInstrumentIsReadyListener : InstrumentIsReadyListener
    {
        public PreInstrumentIsReadyListener(FittingSide side,
            ICommunicationsServiceProvider commServices,
            SideOperation instrumentReady)
            : base(side, commServices, instrumentReady)
        {
        }

        /// <summary>
        /// Returning false means a missing (null) instrument does not count as ready.
        /// </summary>
        protected override bool TreatNullInstrumentAsReady
        {
            get
            {
                return false;
            }
        }
    }
}
