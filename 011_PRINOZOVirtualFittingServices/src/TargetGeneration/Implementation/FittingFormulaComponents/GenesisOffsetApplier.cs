using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Supplies per-level multiplier and bias spectra for the Genesis (eStat 2.0) formula, in the eStat band
    /// layout, from GenesisMultiplierOffsets.csv and GenesisBiasOffsets.csv in Documents, as the eStat
    /// applier reads its files. No built-in rows are held, so without the files the target keeps its levels.
    /// </summary>
    public class GenesisOffsetApplier : MultiplierBiasOffsetApplier
    {
        private readonly SpectrumDefinition _spectrumDefinition;
        private IDictionary<int, Spectrum> _mDictionary;
        private IDictionary<int, Spectrum> _bDictionary;

        public GenesisOffsetApplier(SpectrumDefinition spectrumDefinition, Logger logger, IDirectoryService directoryServiceOverride = null) : base(logger, directoryServiceOverride)
        {
            _spectrumDefinition = spectrumDefinition.ThrowIfNull(nameof(spectrumDefinition));
        }

        internal override IDictionary<int, Spectrum> MultiplierDictionary =>
            ThreadSafe.LazyInit(ref _mDictionary, () => CreateDictionary("GenesisMultiplierOffsets.csv"));

        internal override IDictionary<int, Spectrum> BiasDictionary =>
            ThreadSafe.LazyInit(ref _bDictionary, () => CreateDictionary("GenesisBiasOffsets.csv"));

        private IDictionary<int, Spectrum> CreateDictionary(string fileName)
        {
            var filePath = DirectoryService.CombinePath(DirectoryService.GetMyDocumentsDirectory(), fileName);
            return DirectoryService.FileExists(filePath)
                ? CreateOffsetsDictionaryFromFile(filePath, _spectrumDefinition)
                : new Dictionary<int, Spectrum>();
        }
    }
}
