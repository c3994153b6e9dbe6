using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Himsa.IMC2.DataDefinitions;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Noah4;
using ProFit.Resources.GlobalResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    /// <summary>
    /// REM tool for Affinity Suite. It tracks aided-curve indices per input level and handles
    /// module errors that need special treatment.
    /// </summary>
    class AffinitySuiteTool : IMCRemTool
    {
        public AffinitySuiteTool(IModule module) : base(module)
        {
        }

        public override IEnumerable<int> SupportedMPOSweepLevels
        {
            get { return AllowedMPOSweepLevels; }
        }

        internal override bool SupportsStoreData => true;

        public override IEnumerable<MeasurementConditions> CreateMPOSweepConditions(int mpoSweepLevel)
        {
            foreach (Side monoSide in MeasureSide.GetSingleDormerex2SideIterator())
            {
                yield return CreateMeasurementConditions(monoSide == Side.Right ? TSide.Right : TSide.Left,
                    TMeasurementIdentification.Noise, mpoSweepLevel, TSignalType.AmbientNoise,
                    TVocalEffort.NoSpeech, 0);
            }
        }

        protected override void OnData(DataReady data)
        {
            if (data.Status == DataReadyType.Success && data.Data != null)
            {
                // Success points are rewritten to Successfull so that base handling treats them as
                // successful.
                foreach (var point in data.Data.Where(point => point.Status == TPointStatus.Success))
                {
                    point.Status = TPointStatus.Successfull;
                }
            }

            base.OnData(data);
        }

        /// <summary>
        /// Called when an error has been received by the communications module.
        /// </summary>
        /// <param name="error">Error information.</param>
        protected override void OnError(ErrorInfo error)
        {
            if (error.ErrorType == IMCErrorType.InstFile)
            {
                // Ignore instrument file error. This is not important until other errors happen when something is 
                // wrong with the instrument file.
                AutoRealEarHelper.LogMessage(
                    $"{nameof(AffinitySuiteTool)}.{nameof(OnError)}: Ignoring error - {error.ErrorType} ({error.StatusText})");
                return;
            }

            if (error.ErrorType == IMCErrorType.OutputFile &&
                error.StatusText.Contains("The speaker could not reach the required level"))
            {
                // Affinity suite has a bug where it returns the wrong type of error when it cannot set the hearing aid test box level.  This check will work around 
                // the issue until some time in the future when the ISTS technician complete simulation missing point warning is removed (or until we no longer
                // support a version of Affinity Suite where this occurs.)
                AutoRealEarHelper.LogMessage(
                    $"{nameof(AffinitySuiteTool)}.{nameof(OnError)}: Translating error - {error.ErrorType} ({error.StatusText}) --> {IMCErrorType.GoToPosition}");
                error.ErrorType = IMCErrorType.GoToPosition;
            }

            // An Information error means the speaker has stopped. The operation is stopped under
            // the state lock so it cannot race another state change.
            if (error.ErrorType == IMCErrorType.Information)
            {
                // The speaker has stopped. Stop the current operation if it has not already stopped
                lock (LockOperationStateChanges)
                {
                    IMCRemOperation op = CurrentOperation;
                    if (op != null && op.CanStop)
                    {
                        if (op.State == RemOperationState.Executing || op.State == RemOperationState.Stopping)
                        {
                            op.Stop();
                        }
                    }
                }
            }

            base.OnError(error);
        }

        /// <summary>
        /// Assigns aided-curve indices for a level. Existing indices are kept, and new ones start
        /// after the highest index in use. For example, if indices 0 and 1 are taken, the left and
        /// right sides get 2 and 3.
        /// </summary>
        public override IReadOnlyPair<int?> DetermineAidedMeasurementIndices(InputLevelCategory inputLevel, TSide side)
        {
            if (!AidedMeasurementIndices.TryGetValue(inputLevel, out IPair<int?> indices))
            {
                AidedMeasurementIndices[inputLevel] = indices = new Pair<int?>();
            }

            // Adjust indices of existing aided measurement curves if necessary
            int highestIndexUsed = 0;

            foreach (IPair<int?> measurements in AidedMeasurementIndices.Values)
            {
                foreach (int? index in measurements)
                {
                    if (index != null)
                    {
                        // Index + 1 is stored, so the value is the next free slot, not the
                        // maximum.
                        highestIndexUsed = Math.Max(highestIndexUsed, index.Value + 1);
                    }
                }
            }

            foreach (Side monoSide in ConvertSide(side).GetSingleDormerex2SideIterator())
            {
                if (indices[monoSide] == null)
                {
                    indices[monoSide] = highestIndexUsed++;
                }
            }

            return indices;
        }

        public override void ClearAidedMeasurementCurves(InputLevelCategory inputLevel)
        {
            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature
                .RemMeasurementsProvideMultipleAidedCurves))
            {
                return;
            }

            // Levels with no assigned indices have nothing to clear.
            if (!AidedMeasurementIndices.ContainsKey(inputLevel))
            {
                return;
            }

            List<Tuple<int, TCurveTypeCode>> removed = new List<Tuple<int, TCurveTypeCode>>();
            IPair<int?> removedIndices = AidedMeasurementIndices[inputLevel];
            // Go from highest to lowest index to prevent corrupting the curves still present in 
            // the fitting module.
            foreach (int? index in removedIndices.Where(i => i.HasValue).OrderByDescending(i => i.Value))
            {
                removed.Add(new Tuple<int, TCurveTypeCode>(index.Value, TCurveTypeCode.AidedCurve));
                AutoRealEarHelper.LogMessage($"{GetType().Name}.{nameof(ClearAllMeasurementCurves)}: Clearing {inputLevel} aided curve at index {index} from the REM module.");
            }

            object data = new ClearCurves() {Curves = removed};
            // Failure is an accepted result, yet the indices are dropped regardless, so local
            // bookkeeping continues even if the module refuses.
            ExecuteCommand(IMCCommandEnum.ClearCurves, 0, ref data,
                new[] {IMC2RetParam.RetParamSuccess, IMC2RetParam.RetParamFailure});
            AidedMeasurementIndices.Remove(inputLevel);

            // Adjust remaining indexes
            foreach (int indexRemoved in removedIndices.Where(index => index.HasValue).OrderBy(index => index.Value))
            {
                foreach (var entry in AidedMeasurementIndices.ToList())
                {
                    AidedMeasurementIndices[entry.Key] = AidedMeasurementIndices[entry.Key].Convert(i =>
                        i == null ? null : (i < indexRemoved ? i : i - 1));
                }
            }
        }

        public override void ClearAllMeasurementCurves(bool clearReug = false)
        {
            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature
                .RemMeasurementsProvideMultipleAidedCurves))
            {
                return;
            }

            // ClearAidedMeasurementCurves removes entries from this dictionary, so its keys are
            // copied before being enumerated.
            foreach (InputLevelCategory inputLevel in AidedMeasurementIndices.Keys.ToList())
            {
                ClearAidedMeasurementCurves(inputLevel);
            }
        }
    }
}
