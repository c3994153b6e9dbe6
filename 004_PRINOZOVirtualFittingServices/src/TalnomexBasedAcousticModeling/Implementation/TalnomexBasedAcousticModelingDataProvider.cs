/*
 * Loads the CSV matrices used by Talnomex-based acoustic modeling from a
 * TalnomexBasedAcousticModeling/Data folder beside the executing assembly. Each public getter
 * reads its file again through GetMatrixDataFromFile. The file name is the numeric data set type
 * followed by a style suffix taken from the current hearing aid configuration and acoustic
 * options. The prior probability getter keeps only one column, chosen by earbud or else by
 * modeling vent. Because names are built at call time, one getter can read different files as the
 * style, receiver or earpiece changes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using MathNet.Numerics.Data.Text;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics;
using Style = PRINOZO.TeldeLia.Definition.ProductStructures.Style;

namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Implementation
{
    public class TalnomexBasedAcousticModelingDataProvider : ITalnomexBasedAcousticModelingDataProvider
    {
        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        [NeedsDependency]
		private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        private const string NamespaceString = "TalnomexBasedAcousticModeling";
        private const string SubDirectoryString = "Data";
        private readonly string _dataFileDirectory; 

        /// <summary>
        /// Members are cast to int to form the file name prefix, so reordering them changes which
        /// file each data set reads.
        /// </summary>
        private enum DataSetType
        {
            FeedbackPathCandidates,
            RealEarCouplerDifferenceCandidates,
            PriorProbabilities,
            RawModelingRecdHAs
        }

        /// <summary>
        /// Cast to int for the second file name suffix, giving AP 0, Stock 1 and Dome 2.
        /// </summary>
        private enum RicSubType
        {
            AP,
            Stock,
            Dome
        }

        public TalnomexBasedAcousticModelingDataProvider()
        {
            // Data files are read from a TalnomexBasedAcousticModeling/Data folder beside the
            // executing assembly, not from the working directory.
            this._dataFileDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), NamespaceString, SubDirectoryString);
        }

        public Matrix<double> GetFeedbackCandidateData()
        {
            return GetMatrixDataFromFile(DataSetType.FeedbackPathCandidates);
        }

        public Vector<double> GetPriorProbabilityData()
        {
            Earbud earbud = this._acousticOptionsFeature.EarbudForVentOut;
            ModelingVent modelingVent = this._acousticOptionsFeature.ModelingVentForVentOut;

            // A known earbud takes priority over the vent; a null or Unknown earbud falls back to
            // the vent mapping. A key missing from the chosen dictionary makes its indexer throw
            // KeyNotFoundException.
            int columnIndex = earbud != null && earbud != Earbud.Unknown
                ? _earbudColumnMapping[earbud]
                : _ventColumnMapping[modelingVent];
            
            return GetMatrixDataFromFile(DataSetType.PriorProbabilities).Column(columnIndex);
        }

        public Matrix<double> GetRealEarCouplerDifferenceCandidateData()
        {
            return GetMatrixDataFromFile(DataSetType.RealEarCouplerDifferenceCandidates);
        }

        public Matrix<double> GetRawModelingRecdHAData()
        {
            return GetMatrixDataFromFile(DataSetType.RawModelingRecdHAs);
        }

        private Matrix<double> GetMatrixDataFromFile(DataSetType dataSetType)
        {
            string filenameStyleString = GetStyleStringForFilenames();
            // For example, PriorProbabilities (2) with the suffix _5 reads 2_5.csv. The file is
            // read as dense, comma-delimited, without a header row, and parsed with
            // invariant-culture numbers.
            return DelimitedReader.Read<double>(
                Path.Combine(_dataFileDirectory, $"{(int) dataSetType}{filenameStyleString}.csv"), false, ",", false, CultureInfo.InvariantCulture);
        }

        private string GetStyleStringForFilenames()
        {
            var style = this._hearingAidConfiguration.Style;
            var ricReceiverType = this._acousticOptionsFeature.RicReceiverType?.Position;
            var earpiece = this._acousticOptionsFeature.Earpiece?.Position;
            
            // ApproxDRS uses the same data set ad BTE1, while BTE_312 uses the same data set as BTE0
            Style styleType = style == Style.ApproxDRS ? Style.BTE1 : (style == Style.BTE_312 ? Style.BTE0 : style);

            string extensionForFileName = "_" + ((int)styleType).ToString();
            // Only BTE1 gets a second suffix. A CustomAP receiver gives AP; otherwise a RicEarmold
            // earpiece gives Stock; anything else gives Dome, including a null receiver or
            // earpiece. So a BTE1 Stock file ends in _1 after the style number.
            if (styleType == Style.BTE1)
            {
                RicSubType ricSubtype = ricReceiverType == RicReceiverType.CustomAP ? 
                    RicSubType.AP : 
                    (earpiece == Earpiece.RicEarmold ? RicSubType.Stock : RicSubType.Dome);

                extensionForFileName += "_" + ((int)ricSubtype).ToString();
            }

            return extensionForFileName;
        }

        /// <summary>
        /// Occluded and Tulip share column 1 of the prior probability matrix.
        /// </summary>
        private static readonly Dictionary<Earbud, int> _earbudColumnMapping =
            new Dictionary<Earbud, int> 
            { 
                { Earbud.Power, 0 },
                { Earbud.Occluded, 1 },
                { Earbud.Tulip, 1 },
                { Earbud.Open, 2 },
                { Earbud.Sleeve, 3 }
            };

        /// <summary>
        /// Vent columns are 6 to 8, except Occluded, which reads column 0, the same column as
        /// Earbud.Power.
        /// </summary>
        private static readonly Dictionary<ModelingVent, int> _ventColumnMapping =
            new Dictionary<ModelingVent, int> 
            { 
                { ModelingVent.Occluded, 0 },
                { ModelingVent.Small, 6 },
                { ModelingVent.Medium, 7 },
                { ModelingVent.Large, 8 }
            };
    }
}
