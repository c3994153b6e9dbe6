/*
 * Turns a multimodal record's raw payload into typed frames, with one extension method per
 * modality. Each method first compares the record's ModalityIdentifier with one
 * OperableModalityIdentifiers value and returns null when they differ. On a match, it takes the
 * whole ModalityUniqueData as an array, wraps it in an ArraySegment and passes it to the matching
 * frame type's ArrayFromBytes, returning that list unchanged. No state is kept between calls, so
 * the methods can be called in any order and any number of times on the same record.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Static and stateless, so every getter reads only the record passed to it. A caller holding a
    /// record of unknown modality can try the getters in turn and keep the first non-null result.
    /// </summary>
    public static class MultimodalRecordExtensions
    {
        /// <summary>
        /// The result is null, not an empty list, when the record belongs to another modality, so a
        /// null check is how a caller tells a mismatch apart from frames parsed for this one.
        /// Calling this on a null record throws NullReferenceException at the identifier read,
        /// because an extension method adds no null check of its own.
        /// </summary>
        public static IReadOnlyList<IMmsActivityClassificationModalityV1Frame> GetActivityClassificationFrames(this IMultimodalRecord multimodalRecord)
        {
            // The identifier is checked before the payload is touched, so a payload laid out for
            // another modality is never parsed with this frame type. For example, a record tagged
            // PeriodicSpO2 gets null here and yields frames only from GetPeriodicSpO2Frames.
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.ActivityClassification)
            {
                return null;
            }

            // The segment spans the whole array, with offset zero and count equal to its length,
            // so ArrayFromBytes sees every payload byte. Any limits on payload length or frame
            // size are enforced there, not here. If AsArray yields null, the ArraySegment
            // constructor throws ArgumentNullException.
            return MmsActivityClassificationModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsActivityStepsModalityV1Frame> GetActivityStepsFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.ActivitySteps)
            {
                return null;
            }

            return MmsActivityStepsModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        /// <summary>
        /// The BLE stream statistics payload goes through the same check-then-parse path, and a
        /// record tagged with any other identifier gives null.
        /// </summary>
        public static IReadOnlyList<IMmsBleStreamStatisticsModalityV1Frame> GetBleStreamStatisticsFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.BleStreamStatistics)
            {
                return null;
            }

            return MmsBleStreamStatisticsModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsContinuousHeartRateModalityV1Frame> GetContinuousHeartRateFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.ContinuousHeartRate)
            {
                return null;
            }

            return MmsContinuousHeartRateModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsFallAccelerometerModalityV1Frame> GetFallAccelerometerFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.FallAccelerometer)
            {
                return null;
            }

            return MmsFallAccelerometerModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        /// <summary>
        /// On-demand and periodic variants of one measurement have separate identifiers and
        /// separate frame types. A record tagged OnDemandHeartRate therefore returns null from
        /// GetPeriodicHeartRateFrames, and the reverse also holds.
        /// </summary>
        public static IReadOnlyList<IMmsOnDemandHeartRateModalityV1Frame> GetOnDemandHeartRateFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.OnDemandHeartRate)
            {
                return null;
            }

            return MmsOnDemandHeartRateModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsOnDemandRespiratoryRateModalityV1Frame> GetOnDemandRespiratoryRateFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.OnDemandRespiratoryRate)
            {
                return null;
            }

            return MmsOnDemandRespiratoryRateModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsOnDemandSpO2ModalityV1Frame> GetOnDemandSpO2Frames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.OnDemandSpO2)
            {
                return null;
            }

            return MmsOnDemandSpO2ModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsOnDemandTemperatureModalityV1Frame> GetOnDemandTemperatureFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.OnDemandTemperature)
            {
                return null;
            }

            return MmsOnDemandTemperatureModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsPeriodicHeartRateModalityV1Frame> GetPeriodicHeartRateFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.PeriodicHeartRate)
            {
                return null;
            }

            return MmsPeriodicHeartRateModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsPeriodicRespiratoryRateModalityV1Frame> GetPeriodicRespiratoryRateFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.PeriodicRespiratoryRate)
            {
                return null;
            }

            return MmsPeriodicRespiratoryRateModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsPeriodicSpO2ModalityV1Frame> GetPeriodicSpO2Frames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.PeriodicSpO2)
            {
                return null;
            }

            return MmsPeriodicSpO2ModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        public static IReadOnlyList<IMmsPeriodicTemperatureModalityV1Frame> GetPeriodicTemperatureFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.PeriodicTemperature)
            {
                return null;
            }

            return MmsPeriodicTemperatureModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        /// <summary>
        /// Sleep monitor data is matched and parsed exactly like the vital-sign getters above, only
        /// with its own identifier and frame type.
        /// </summary>
        public static IReadOnlyList<IMmsSleepMonitorModalityV1Frame> GetSleepMonitorFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.SleepMonitor)
            {
                return null;
            }

            return MmsSleepMonitorModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            
        /// <summary>
        /// The Test modality gets no special handling; it is parsed like the others whenever its
        /// identifier matches.
        /// </summary>
        public static IReadOnlyList<IMmsTestModalityV1Frame> GetTestFrames(this IMultimodalRecord multimodalRecord)
        {
            if (multimodalRecord.ModalityIdentifier != OperableModalityIdentifiers.Test)
            {
                return null;
            }

            // Each getter pairs one identifier with one frame type. A new modality therefore needs
            // another method of this same shape, so that the check and the parser stay matched.
            return MmsTestModalityV1Frame.ArrayFromBytes(new ArraySegment<byte>(multimodalRecord.ModalityUniqueData.AsArray()));
        }
            

    }
}
