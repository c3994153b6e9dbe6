using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MathNet.Numerics.Data.Text;
using MathNet.Numerics.LinearAlgebra;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation
{
    /// <summary>
    /// Reads the model prediction data from comma separated files in an AcousticModelOptimizationV3/Data folder
    /// beside the executing assembly, as the Talnomex based modeling data provider reads its tables: the three
    /// prediction matrices (one row a line), the three spectra (frequencies in Hz on the first line, levels in dB
    /// on the second) and the two calibration scalings (secondary path, then real-ear coupler difference, on one
    /// line). No data ships with this source.
    /// </summary>
    public class ModelPredictionDataProvider : IModelPredictionDataProvider
    {
        private readonly string _dataFileDirectory;

        public ModelPredictionDataProvider()
        {
            _dataFileDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AcousticModelOptimizationV3", "Data");
        }

        public Matrix<double> GetRecdPredictionData() => Read("RecdPrediction");

        public Matrix<double> GetVentInPredictionData() => Read("VentInPrediction");

        public Matrix<double> GetVentOutPredictionData() => Read("VentOutPrediction");

        public double SecondaryPathCalibrationScaling => Read("CalibrationScaling")[0, 0];

        public double RealEarCouplerDifferenceCalibrationScaling => Read("CalibrationScaling")[0, 1];

        public Spectrum AverageReceiverModel => ReadSpectrum("AverageReceiverModel");

        public Spectrum CouplerTransform2ccTo711 => ReadSpectrum("CouplerTransform2ccTo711");

        public Spectrum RealEarCouplerDifferenceCorrection => ReadSpectrum("RealEarCouplerDifferenceCorrection");

        private Spectrum ReadSpectrum(string name)
        {
            var rows = Read(name);
            return new Spectrum(rows.Row(1).ToArray(), new SpectrumDefinition(rows.Row(0).Select(f => (int)f)));
        }

        private Matrix<double> Read(string name) =>
            DelimitedReader.Read<double>(Path.Combine(_dataFileDirectory, name + ".csv"), false, ",", false, CultureInfo.InvariantCulture);
    }
}
