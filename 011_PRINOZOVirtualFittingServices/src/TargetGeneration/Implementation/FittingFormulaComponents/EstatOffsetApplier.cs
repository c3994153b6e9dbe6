/*
 * Supplies two offset tables, a multiplier table and a bias table, each mapping an int key to a
 * Spectrum over a fixed set of 24 frequencies. Each table is built once on first access and then
 * kept in a field. If a CSV with the matching name exists in the My Documents directory, the table
 * is read from that file through the inherited CreateOffsetsDictionaryFromFile. Otherwise a
 * built-in table with keys 40 to 95 in steps of 5 is returned. The base class
 * MultiplierBiasOffsetApplier reads the tables through the two overridden properties.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Adds only the table data and where it comes from; how the tables are applied is left to
    /// MultiplierBiasOffsetApplier.
    /// </summary>
    public class EstatOffsetApplier : MultiplierBiasOffsetApplier
    {
        /// <summary>
        /// Cache for MultiplierDictionary; it stays null until the property is first read.
        /// </summary>
        private IDictionary<int, Spectrum> _mDictionary;
        /// <summary>
        /// Cache for BiasDictionary; like _mDictionary, it is filled lazily and separately, so one
        /// table can come from a file while the other uses the defaults.
        /// </summary>
        private IDictionary<int, Spectrum> _bDictionary;

        /// <summary>
        /// Shared by both built-in tables and by file loading. Every built-in row has exactly 24
        /// values, one per frequency here, in the same ascending order.
        /// </summary>
        private readonly SpectrumDefinition _spectrumDefinition = new SpectrumDefinition(new[] {
            150, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000,
            5000, 6000, 6300, 8000, 9400 });

        /// <summary>
        /// The optional directory service is handed to the base class, which exposes it as
        /// DirectoryService; both the file lookups and the file reads below go through it.
        /// </summary>
        public EstatOffsetApplier(Logger logger, IDirectoryService directoryServiceOverride = null) : base(logger, directoryServiceOverride)
        {

        }
        /// <summary>
        /// ThreadSafe.LazyInit stores the factory's result in _mDictionary, so the file check and
        /// the loading run on first access rather than on every read. A CSV added or changed after
        /// that first read is not picked up by this instance.
        /// </summary>
        internal override IDictionary<int, Spectrum> MultiplierDictionary =>
            ThreadSafe.LazyInit(ref _mDictionary, CreateMultiplierDictionary);
        
        private IDictionary<int, Spectrum> CreateMultiplierDictionary()
        {
            // The path is built from the My Documents directory of whatever DirectoryService is in
            // use, so passing an override in the constructor redirects the lookup.
            var fileOutput = DirectoryService.CombinePath(DirectoryService.GetMyDocumentsDirectory(),
                "EStatMultiplierOffsets.csv");
            // A missing file is not an error; it selects the built-in table below.
            if (!DirectoryService.FileExists(fileOutput))
            {
                // Built-in multiplier rows: keys 40, 45 and 50 share one row, and keys 80 to 95
                // share another. From key 70 upward, the last five frequencies get negative
                // values.
                return new Dictionary<int, Spectrum>
                {
                    {40, new Spectrum(new double[]{0.5, 0.5, 0.5, 0.5, 0.39997288, 0.296578428, 0.2, 0.166657627, 0.14150375, 0.132192809, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.044966029, 0, 0, 0, 0}, _spectrumDefinition)}, 
                    {45, new Spectrum(new double[]{0.5, 0.5, 0.5, 0.5, 0.39997288, 0.296578428, 0.2, 0.166657627, 0.14150375, 0.132192809, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.044966029, 0, 0, 0, 0}, _spectrumDefinition)}, 
                    {50, new Spectrum(new double[]{0.5, 0.5, 0.5, 0.5, 0.39997288, 0.296578428, 0.2, 0.166657627, 0.14150375, 0.132192809, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.1, 0.044966029, 0, 0, 0, 0}, _spectrumDefinition)}, 
                    {55, new Spectrum(new double[]{0.466666667, 0.466666667, 0.466666667, 0.466666667, 0.372196609, 0.274546294, 0.183333333, 0.155548022, 0.134586458, 0.126827341, 0.1, 0.094634532, 0.090250625, 0.088698802, 0.083333333, 0.083333333, 0.083333333, 0.083333333, 0.083333333, 0.037471691, 0, 0, 0, 0}, _spectrumDefinition)}, 
                    {60, new Spectrum(new double[]{0.433333333, 0.433333333, 0.433333333, 0.433333333, 0.344420338, 0.252514159, 0.166666667, 0.144438418, 0.127669167, 0.121461873, 0.1, 0.089269064, 0.08050125, 0.077397603, 0.066666667, 0.066666667, 0.066666667, 0.066666667, 0.066666667, 0.029977352, 0, 0, 0, 0}, _spectrumDefinition)}, 
                    {65, new Spectrum(new double[]{0.4, 0.4, 0.4, 0.4, 0.316644067, 0.230482024, 0.15, 0.133328813, 0.120751875, 0.116096405, 0.1, 0.083903595, 0.070751875, 0.066096405, 0.05, 0.05, 0.05, 0.05, 0.05, 0.022483014, 0, 0, 0, 0}, _spectrumDefinition)}, 
                    {70, new Spectrum(new double[]{0.366666667, 0.366666667, 0.366666667, 0.366666667, 0.288867795, 0.208449889, 0.133333333, 0.122219209, 0.113834583, 0.110730936, 0.1, 0.078538127, 0.0610025, 0.054795206, 0.033333333, 0.033333333, 0.033333333, 0.033333333, 0.033333333, -0.003355981, -0.033333333, -0.033333333, -0.033333333, -0.033333333}, _spectrumDefinition)}, 
                    {75, new Spectrum(new double[]{0.333333333, 0.333333333, 0.333333333, 0.333333333, 0.261091524, 0.186417754, 0.116666667, 0.111109604, 0.106917292, 0.105365468, 0.1, 0.073172659, 0.051253125, 0.043494008, 0.016666667, 0.016666667, 0.016666667, 0.016666667, 0.016666667, -0.029194976, -0.066666667, -0.066666667, -0.066666667, -0.066666667}, _spectrumDefinition)}, 
                    {80, new Spectrum(new double[]{0.3, 0.3, 0.3, 0.3, 0.233315253, 0.164385619, 0.1, 0.1, 0.1, 0.1, 0.1, 0.067807191, 0.04150375, 0.032192809, 0, 0, 0, 0, 0, -0.055033971, -0.1, -0.1, -0.1, -0.1}, _spectrumDefinition)}, 
                    {85, new Spectrum(new double[]{0.3, 0.3, 0.3, 0.3, 0.233315253, 0.164385619, 0.1, 0.1, 0.1, 0.1, 0.1, 0.067807191, 0.04150375, 0.032192809, 0, 0, 0, 0, 0, -0.055033971, -0.1, -0.1, -0.1, -0.1}, _spectrumDefinition)}, 
                    {90, new Spectrum(new double[]{0.3, 0.3, 0.3, 0.3, 0.233315253, 0.164385619, 0.1, 0.1, 0.1, 0.1, 0.1, 0.067807191, 0.04150375, 0.032192809, 0, 0, 0, 0, 0, -0.055033971, -0.1, -0.1, -0.1, -0.1}, _spectrumDefinition)}, 
                    {95, new Spectrum(new double[]{0.3, 0.3, 0.3, 0.3, 0.233315253, 0.164385619, 0.1, 0.1, 0.1, 0.1, 0.1, 0.067807191, 0.04150375, 0.032192809, 0, 0, 0, 0, 0, -0.055033971, -0.1, -0.1, -0.1, -0.1}, _spectrumDefinition)}
                };
            }
            // The file path is only reached when the file exists; parsing, and any failure while
            // reading it, are handled by the inherited method.
            return CreateOffsetsDictionaryFromFile(fileOutput, _spectrumDefinition);
        }

        /// <summary>
        /// Same lazy pattern as MultiplierDictionary, but cached in _bDictionary and built from
        /// EStatBiasOffsets.csv.
        /// </summary>
        internal override IDictionary<int, Spectrum> BiasDictionary =>
            ThreadSafe.LazyInit(ref _bDictionary, CreateBiasDictionary);

        private IDictionary<int, Spectrum> CreateBiasDictionary()
        {
            // Resolved the same way as the multiplier file: the My Documents directory of the
            // current DirectoryService plus a fixed file name.
            var fileOutput = DirectoryService.CombinePath(DirectoryService.GetMyDocumentsDirectory(),
                "EStatBiasOffsets.csv");
            // The check is made once, at creation time, for the same reason as in the multiplier
            // table.
            if (!DirectoryService.FileExists(fileOutput))
            {
                // Built-in bias rows are all negative. Keys 40 to 50 share one row and keys 80 to
                // 95 share another. Rows 70 and up are given to four decimals, while the lower
                // rows carry nine.
                return new Dictionary<int, Spectrum>
                {
                    {40, new Spectrum(new double[]{-5, -5, -5, -5, -5, -5, -5, -5.666847467, -6.169925001, -6.35614381, -7, -6.678071905, -6.415037499, -6.321928095, -6, -5.678071905, -5.415037499, -5.344648171, -5, -3.899320574, -3, -3, -3, -3}, _spectrumDefinition)}, 
                    {45, new Spectrum(new double[]{-5, -5, -5, -5, -5, -5, -5, -5.666847467, -6.169925001, -6.35614381, -7, -6.678071905, -6.415037499, -6.321928095, -6, -5.678071905, -5.415037499, -5.344648171, -5, -3.899320574, -3, -3, -3, -3}, _spectrumDefinition)},
                    {50, new Spectrum(new double[]{-5, -5, -5, -5, -5, -5, -5, -5.666847467, -6.169925001, -6.35614381, -7, -6.678071905, -6.415037499, -6.321928095, -6, -5.678071905, -5.415037499, -5.344648171, -5, -3.899320574, -3, -3, -3, -3}, _spectrumDefinition)},
                    {55, new Spectrum(new double[]{-5.333333333, -5.333333333, -5.333333333, -5.333333333, -5.222192089, -5.107309365, -5, -5.666847467, -6.169925001, -6.35614381, -7, -6.78538127, -6.610025, -6.547952063, -6.333333333, -6.011405238, -5.748370833, -5.677981505, -5.333333333, -4.232653907, -3.333333333, -3.333333333, -3.333333333, -3.333333333}, _spectrumDefinition)},
                    {60, new Spectrum(new double[]{-5.666666667, -5.666666667, -5.666666667, -5.666666667, -5.444384178, -5.21461873, -5, -5.666847467, -6.169925001, -6.35614381, -7, -6.892690635, -6.8050125, -6.773976032, -6.666666667, -6.344738572, -6.081704166, -6.011314838, -5.666666667, -4.56598724, -3.666666667, -3.666666667, -3.666666667, -3.666666667}, _spectrumDefinition)},
                    {65, new Spectrum(new double[]{-6, -6, -6, -6, -5.666576266, -5.321928095, -5, -5.666847467, -6.169925001, -6.35614381, -7, -7, -7, -7, -7, -6.678071905, -6.415037499, -6.344648171, -6, -4.899320574, -4, -4, -4, -4}, _spectrumDefinition)},
                    {70, new Spectrum(new double[]{-6.6667, -6.6667, -6.6667, -6.6667, -6.3332, -5.9886, -5.6667, -6.3335, -6.8366, -7.0228, -7.6667, -7.6667, -7.6667, -7.6667, -7.6667, -7.452, -7.2767, -7.2298, -7, -5.7159, -4.6667, -4.6667, -4.6667, -4.6667}, _spectrumDefinition)},
                    {75, new Spectrum(new double[]{-7.3333, -7.3333, -7.3333, -7.3333, -6.9999, -6.6553, -6.3333, -7.0002, -7.5033, -7.6895, -8.3333, -8.3333, -8.3333, -8.3333, -8.3333, -8.226, -8.1383, -8.1149, -8, -6.5324, -5.3333, -5.3333, -5.3333, -5.3333}, _spectrumDefinition)},
                    {80, new Spectrum(new double[]{-8, -8, -8, -8, -7.6666, -7.3219, -7, -7.6668, -8.1699, -8.3561, -9, -9, -9, -9, -9, -9, -9, -9, -9, -7.349, -6, -6, -6, -6}, _spectrumDefinition)},
                    {85, new Spectrum(new double[]{-8, -8, -8, -8, -7.6666, -7.3219, -7, -7.6668, -8.1699, -8.3561, -9, -9, -9, -9, -9, -9, -9, -9, -9, -7.349, -6, -6, -6, -6}, _spectrumDefinition)},
                    {90, new Spectrum(new double[]{-8, -8, -8, -8, -7.6666, -7.3219, -7, -7.6668, -8.1699, -8.3561, -9, -9, -9, -9, -9, -9, -9, -9, -9, -7.349, -6, -6, -6, -6}, _spectrumDefinition)},
                    {95, new Spectrum(new double[]{-8, -8, -8, -8, -7.6666, -7.3219, -7, -7.6668, -8.1699, -8.3561, -9, -9, -9, -9, -9, -9, -9, -9, -9, -7.349, -6, -6, -6, -6}, _spectrumDefinition)}
                };
            }
            // The file-based table is built against the same 24-frequency definition as the
            // defaults.
            return CreateOffsetsDictionaryFromFile(fileOutput, _spectrumDefinition);
        }
    }
}
