using System.Collections.Generic;
using ProFit.Framework.Configuration;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary> Display curve with name </summary>
    public class NamedCurve
    {
        /// <summary> Name of the curve </summary>
        public string Name { get; }

        /// <summary> Curve of type Dictionary&lt;int,double&gt; of frequency value vs amplitude value </summary>
        public Dictionary<int, double> Curve { get; }

        /// <summary> Constructor of the named curve </summary>
        /// <param name="name"> this is the name of the curve that appears in the figure </param>
        /// <param name="curve">Frequency vs amplitude, to be plotted </param>
        public NamedCurve(string name, Dictionary<int, double> curve)
        {
            // The dictionary is kept by reference, so later changes by the caller show up in the
            // plotted curve.
            this.Name = name;
            // Keys are frequencies and values amplitudes; Dictionary iteration order is what the
            // plot receives.
            this.Curve = curve;
        }

        
    }
}
