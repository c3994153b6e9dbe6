using System.Linq; 
using System.Text;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.CounselingTools.HearingLossSimulator 
{ 
    /// <summary>
    /// Stores a curve of pure tone measurements
    /// </summary>
    public class AudiometricCurve : AddRangeObservableCollection<AudiometricPoint>
   {
        public AudiometricCurve() 
        {
        }

        /// <summary>
        /// Populates an audiometric curve from the audiogram data
        /// </summary>
        /// <param name="curve">Audiogram curve data.</param>
        public void PopulateCurve(AudiogramSpectrum curve)
        {
            // Clear raises a Reset, and then each Add notifies separately. AddRange is not used
            // here.
            this.Clear(); 
            // Assumes ValuesList holds at least Count entries. Every point is marked Valid and
            // visible.
            for (int x = 0; x < curve.Count; x++) 
           { 
                this.Add(new AudiometricPoint(curve.ValuesList[x].Frequency, curve.ValuesList[x].Value, AudiogramPointType.Normal)); 
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each point is followed by a colon, including the last one. For example,
            // "250,10:500,20:".
            foreach(AudiometricPoint point in this)
            {
                sb.Append(point.ToString());
                sb.Append(":");
            } 
            return sb.ToString();
        }
   }
} 
