/*
 * Records a swap fit: per-side source and destination instrument details, a side number and
 * whether begin was clicked. Source and Dest are created with the object and have no setters, so
 * callers fill their entries instead of replacing them.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Components;

namespace ProFit.DataTracking.DataTrackingObjects
{
    public class SwapFitData
    {
        public IPair<SwapFitDataInstrument> Source { get; } = new Pair<SwapFitDataInstrument>();

        public IPair<SwapFitDataInstrument> Dest { get; } = new Pair<SwapFitDataInstrument>();

        public SwapFitData()
        {
            Side = 0;
            BeginClicked = false;
        }

        public int Side { get; set; }

        public bool BeginClicked { get; set; }

        /// <summary>
        /// Describes one instrument; its strings start empty, while its numbers and
        /// CircuitConfiguration keep their default values.
        /// </summary>
        public class SwapFitDataInstrument
        {
            public SwapFitDataInstrument()
            {
                ProductFamily = string.Empty;
                Matrix = string.Empty;
                FirmwareConfigVersion = string.Empty;
            }

            public string ProductFamily { get; set; }

            public int Style { get; set; }

            public string Matrix { get; set; }

            public int DesignGroup { get; set; }

            public CircuitConfiguration CircuitConfiguration { get; set; }

            public string FirmwareConfigVersion { get; set; }
        }
    }
}
