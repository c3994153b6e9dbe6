using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public record MatrixRankResult(Matrix RecommendedMatrix, bool IsLargerStyleRecommended);

    public class MatrixRank
    {
        /// <summary>
        ///     The Dictionary for BTE Thresholds to Matrix Gain Mapping
        /// </summary>
        private static readonly Dictionary<int, Matrix> _bteThresholdToMatrixMap = new()
        {
            { 85, new Matrix(130, 70) }, { 90, new Matrix(140, 80) }
        };

        /// <summary>
        ///     The Dictionary for RIC Thresholds to Matrix Gain Mapping
        ///     <para>Key: Threshold</para>
        ///     <para>Value: A combination of RIC receiver type and the suggested matrix</para>
        /// </summary>
        private static readonly Dictionary<int, (RicReceiverType HearingAidMatrixReceiverType, Matrix Matrix)> _ricThesholdToMatrixMap =
            new()
            {
                { 65, (RicReceiverType.Stock, new Matrix(115, 50)) },
                { 75, (RicReceiverType.Stock, new Matrix(120, 60)) },
                { 80, (RicReceiverType.CustomAP, new Matrix(120, 60)) },
                { 85, (RicReceiverType.CustomAP, new Matrix(130, 70)) }
            };

        /// <summary>
        ///     The Dictionary for NonRIC Thresholds to Matrix Gain Mapping
        /// </summary>
        private static readonly Dictionary<int, Matrix> _nonRicThresholdToMatrixMap = new()
        {
            { 35, new Matrix(110, 35) },
            { 50, new Matrix(110, 40) },
            { 70, new Matrix(115, 50) },
            { 85, new Matrix(120, 60) },
            { 90, new Matrix(130, 70) }
        };

        /// <summary>
        ///     Ranks the Products for a given audiogram and Style
        /// </summary>
        /// <param name="audiogramSpectrum">The audiogram spectrum for which we are ranking products</param>
        /// <param name="matricesAvailableForRanking">
        ///     The list of matricnes available which likely depends on product line, style,
        ///     form factor and manufacturer
        /// </param>
        /// <param name="style">Style for which the ranking is happening</param>
        /// <param name="matrixIndex">The outpout Matrix index</param>
        /// <param name="isAppropriate">The outpout Matrix approproiate flag</param>
        /// <param name="ricReceiverType">Receiver type for RIC styles</param>
        public static void Rank(AudiogramSpectrum audiogramSpectrum, IReadOnlyList<Matrix> matricesAvailableForRanking, Style style,
            out int matrixIndex, out bool isAppropriate, out RicReceiverType ricReceiverType)
        {
            // Throws when the list is null or empty, so the matching below can always rely on
            // having at least one matrix.
            matricesAvailableForRanking.ThrowIfNullOrEmpty(nameof(matricesAvailableForRanking));
            var thresholdToUseForMatching = DetermineRecommendationThreshold(audiogramSpectrum);
            FindClosestMatrixMatch(thresholdToUseForMatching, matricesAvailableForRanking, style, out matrixIndex, out isAppropriate, out ricReceiverType);
        }

        /// <summary>
        ///     Ranks the Prducts for the given audiogram and style
        /// </summary>
        /// <param name="audiogramSpectrum">The audiogram spectrum for which we are ranking products</param>
        /// <param name="matricesAvailableForRanking">
        ///     The list of matricnes available which likely depends on product line, style,
        ///     form factor and manufacturer
        /// </param>
        /// <param name="style">Style for which the ranking is happening</param>
        /// <param name="ricReceiverType">Receiver type for RIC styles</param>
        public static MatrixRankResult Rank(AudiogramSpectrum audiogramSpectrum, IReadOnlyList<Matrix> matricesAvailableForRanking, Style style,
            RicReceiverType ricReceiverType = null)
        {
            matricesAvailableForRanking.ThrowIfNullOrEmpty(nameof(matricesAvailableForRanking));
            // This overload gets its target gain from the helper and ignores the threshold maps in
            // this class.
            var matrixGain = AcousticsRecommendationHelper.GetDefaultMatrixGain(audiogramSpectrum, style, ricReceiverType);
            var recommendedMatrixFromRanking = FindBestMatchFromMatricesAvailable(matricesAvailableForRanking, matrixGain);

            var isLargerStyleRecommended = AcousticsRecommendationHelper.IsLargerStyleRecommended(audiogramSpectrum, style);
            return new MatrixRankResult(recommendedMatrixFromRanking, isLargerStyleRecommended);
        }

        public static (Matrix matrixR, Matrix matrixL) ResolveBinauralMatrices(Matrix currentRightMatrix, Matrix currentLeftMatrix)
        {
            // Pairs are returned unchanged if either side is missing, either gain is outside 40 to
            // 60, or the two gains are already equal.
            if (currentRightMatrix == null || currentLeftMatrix == null || currentRightMatrix.Gain > 60 || currentLeftMatrix.Gain > 60 ||
                currentRightMatrix.Gain < 40 || currentLeftMatrix.Gain < 40 || currentRightMatrix.Gain == currentLeftMatrix.Gain)
            {
                return (currentRightMatrix, currentLeftMatrix);
            }

            // When the gains differ by exactly one step (40/50 or 50/60), both ears get the
            // higher-gain matrix. For example, right 40 and left 50 gives (left, left). A pair of
            // 40 and 60 falls through unchanged.
            if ((currentRightMatrix.Gain == 40 && currentLeftMatrix.Gain == 50) || (currentRightMatrix.Gain == 50 && currentLeftMatrix.Gain == 60))
            {
                return (currentLeftMatrix, currentLeftMatrix);
            }

            if ((currentRightMatrix.Gain == 50 && currentLeftMatrix.Gain == 40) || (currentRightMatrix.Gain == 60 && currentLeftMatrix.Gain == 50))
            {
                return (currentRightMatrix, currentRightMatrix);
            }
            return (currentRightMatrix, currentLeftMatrix);
        }

        /// <summary>
        ///     Determines the recommendation threshold for a given audiogram.
        /// </summary>
        private static int DetermineRecommendationThreshold(AudiogramSpectrum audiogramSpectrum)
        {
            // A missing 500 Hz or 2000 Hz point counts as 40.
            var threshold500 = audiogramSpectrum?.ContainsKey(500) == true ? ExtractValue(audiogramSpectrum[500]) : 40;
            var threshold2000 = audiogramSpectrum?.ContainsKey(2000) == true ? ExtractValue(audiogramSpectrum[2000]) : 40;
            // Uses the 2000 Hz threshold, unless the 500 Hz threshold is higher. In that case it
            // uses 500 Hz plus 10, capped at 120. For example, 500 Hz at 70 and 2000 Hz at 60
            // gives 80.
            return threshold2000 >= threshold500 ? threshold2000 : IntExtensions.LimitByUpperBound(threshold500 + 10, 120);
        }

        /// <summary>
        ///     Extract the value for an given audiogramPoint
        /// </summary>
        private static int ExtractValue(AudiogramPoint audiogramPoint)
        {
            if (audiogramPoint.AudiogramPointType.Equals(AudiogramPointType.Normal) || audiogramPoint.AudiogramPointType.Equals(AudiogramPointType.Masked))
            {
                return audiogramPoint.Value;
            }

            if (audiogramPoint.AudiogramPointType.Equals(AudiogramPointType.NoResponse) || audiogramPoint.AudiogramPointType.Equals(AudiogramPointType.MaskedNoResponse))
            {
                // No-response points count as 130, which is above every map key, so they always
                // pick the largest key.
                return 130;
            }

            // Any other point type counts as 0.
            return 0;
        }

        /// <summary>
        ///     Finds the closest matrix match.
        /// </summary>
        private static void FindClosestMatrixMatch(int thresholdToUseForMatching, IReadOnlyList<Matrix> matricesAvailableForRanking, Style style,
            out int matrixIndex, out bool isAppropriate, out RicReceiverType ricReceiverType)
        {
            // If there is only one matrix to choose from, the index is zero and the prescription is appropriate. 
            var hearingAidIsRic = style.ToShellCode() == ShellCode.RIC;
            ricReceiverType = RicReceiverType.Unknown;
            // With a single matrix there is nothing to rank. For RIC styles the receiver type is
            // taken from the first map entry, which is Stock.
            if (matricesAvailableForRanking.Count == 1)
            {
                matrixIndex = 0;
                isAppropriate = true;
                if (hearingAidIsRic)
                {
                    ricReceiverType = _ricThesholdToMatrixMap.First().Value.HearingAidMatrixReceiverType;
                }
                return;
            }

            Matrix closestMatchedMatrix;
            if (hearingAidIsRic)
            {
                var mapperThreshold = FindBestMatchInDictionaryKeys(thresholdToUseForMatching, _ricThesholdToMatrixMap.Keys.AsReadOnlyList());
                closestMatchedMatrix = FindBestMatchFromMatricesAvailable(matricesAvailableForRanking, _ricThesholdToMatrixMap[mapperThreshold].Matrix);
                ricReceiverType = _ricThesholdToMatrixMap[mapperThreshold].HearingAidMatrixReceiverType;
            }
            else if (style.ToShellCode() == ShellCode.BTE)
            {
                var mapperThreshold = FindBestMatchInDictionaryKeys(thresholdToUseForMatching, _bteThresholdToMatrixMap.Keys.AsReadOnlyList());
                closestMatchedMatrix = FindBestMatchFromMatricesAvailable(matricesAvailableForRanking, _bteThresholdToMatrixMap[mapperThreshold]);
            }
            else
            {
                // Only SuperPower may use the 35 key. Every other style starts matching at 50.
                var ignoreMatrix35 = style == Style.SuperPower ? 0 : 1;
                var mapperThreshold = FindBestMatchInDictionaryKeys(thresholdToUseForMatching, _nonRicThresholdToMatrixMap.Keys.Skip(ignoreMatrix35).AsReadOnlyList());
                closestMatchedMatrix = FindBestMatchFromMatricesAvailable(matricesAvailableForRanking, _nonRicThresholdToMatrixMap[mapperThreshold]);
            }
            // The index comes from reference or Equals lookup in the list. The match always comes
            // from that same list, so it is found.
            matrixIndex = matricesAvailableForRanking.ToList().IndexOf(closestMatchedMatrix);
            isAppropriate = true;
        }

        /// <summary>
        ///     Performs a best match serach from the Available keys
        ///     <para>Loops thorugh the available keys in ascending order and return the first key that is equal or larger</para>
        /// </summary>
        /// <returns>First available key that's equal or larger</returns>
        private static int FindBestMatchInDictionaryKeys(int valueToUsingForMatching, IReadOnlyList<int> keys)
        {
            // Starts at the last key, so a value above every key ends on the largest one. The keys
            // must be in ascending order, which here relies on the order of the dictionary
            // literals. For example, 72 against 35, 50, 70, 85, 90 gives 85.
            var mapperThreshold = keys.Last();
            foreach (var key in keys)
            {
                mapperThreshold = key;
                if (valueToUsingForMatching <= key)
                {
                    break;
                }
            }
            return mapperThreshold;
        }

        /// <summary>
        ///     Find the best matching matrix from the available matrix
        ///     <para>Return the matrix passed as it is, if it's there in the list</para>
        /// </summary>
        private static Matrix FindBestMatchFromMatricesAvailable(IReadOnlyList<Matrix> matrixList, Matrix matrixSelected)
        {
            // An exact match, including output, wins first. Otherwise matching falls back to gain
            // alone.
            if (matrixList.Contains(matrixSelected))
            {
                return matrixSelected;
            }
            return FindBestMatchFromMatricesAvailable(matrixList, matrixSelected.Gain);
        }

        /// <summary>
        ///     Find the best matching matrix from the available matrix
        ///     <para>Return the first matrix from the available list of matrix, if the passed gain is not available</para>
        /// </summary>
        private static Matrix FindBestMatchFromMatricesAvailable(IReadOnlyList<Matrix> matrixList, int matrixGainSelected)
        {
            var matrixesWithSameGain = matrixList.Where(matrix => matrix.Gain == matrixGainSelected);
            if (!matrixesWithSameGain.Any())
            {
                var minGainInList = matrixList.Select(matrix => matrix.Gain).Min();
                var maxGainInList = matrixList.Select(matrix => matrix.Gain).Max();

                // A gain above every entry snaps to the highest gain. Any other missing gain,
                // including one between two entries, snaps to the lowest gain, not the nearest.
                if (matrixGainSelected > maxGainInList)
                {
                    matrixesWithSameGain = matrixList.Where(matrix => matrix.Gain == maxGainInList);
                }
                else
                {
                    matrixesWithSameGain = matrixList.Where(matrix => matrix.Gain == minGainInList);
                }
            }
            // Among matrices with the same gain, the one with the lowest output is chosen.
            return matrixesWithSameGain.OrderBy(matrix => matrix.Output).First();
        }
    }
}
