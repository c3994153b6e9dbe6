/*
 * Sends DSLIO wrapper calls across a stream as binary commands. For the query methods, it reads
 * the typed reply back from the same stream. Each public method builds a ProxyCommand tagged with
 * a command id and this proxy's InstanceId, appends its arguments in a fixed order, and sends it.
 * The server's command handler reads those fields back in the same order, so both sides must
 * change together. Fitting formula options travel as one length-prefixed byte block built by
 * SerializeFittingFormulaOptionsToBytes. Dispose sends a dispose command for the instance and does
 * not release anything locally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.NetProxyInterface.DSLIO.Client
{
    /// <summary>
    /// Client proxy for calling the DSLIO wrapper.
    /// </summary>
    internal class DslioWrapperProxy : IDslioManagedWrapper, IDisposable
    {
        /// <summary>
        /// Shared by every call on this proxy. A method that expects a reply reads it from this
        /// stream right after sending. Dispose does not close it.
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// Gets the instance identifier.
        /// </summary>
        public uint InstanceId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DslioWrapperProxy" /> class.
        /// </summary>
        public DslioWrapperProxy(Stream stream, uint instanceId)
        {
            // The server keys its wrapper instances by this id and creates one the first time an
            // id is seen, so each distinct id maps to its own remote wrapper.
            InstanceId = instanceId;
            _stream = stream;
        }

        /// <summary>
        /// Gets if this proxy is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <inheritdoc />
        public void Dispose()
        {
            // Tells the server to dispose and forget the wrapper for InstanceId; no reply is read
            // here.
            var command = new ProxyCommand(ProxyCommandId.DslioDispose, InstanceId);
            command.Send(_stream);
            // Set only after Send returns, so if sending throws the proxy still reports itself as
            // not disposed.
            IsDisposed = true;
        }

        /// <summary>
        /// Packs the options entity into a block that DeserializeFittingFormulaOptionsFromStream on
        /// the server unpacks field by field in exactly this order. Reordering, adding or removing
        /// a field here without the same change there shifts every later offset.
        /// </summary>
        private static byte[] SerializeFittingFormulaOptionsToBytes(IFittingFormulaOptions fittingFormulaOptions)
        {
            var byteList = new List<byte>();
            var entity = fittingFormulaOptions.Serialize();
            // Each enum is narrowed to a single byte, so only underlying values 0 to 255 survive
            // the round trip.
            byteList.Add((byte)entity.RealEarCouplerDifferenceType);
            // Lists must come out as a 4-byte count followed by the items, since that is the
            // layout the server's ReadDoubles and ReadInts expect.
            byteList.SerializeDoubles(entity.RealEarCouplerDifference);
            byteList.Add((byte)entity.RealEarUnaidedGainType);
            byteList.SerializeDoubles(entity.RealEarUnaidedGain);
            byteList.Add((byte)entity.PatientType);
            byteList.Add((byte)entity.AudiometryType);
            byteList.SerializeInts(entity.Frequencies);
            byteList.SerializeDoubles(entity.Thresholds);
            // Booleans travel as one byte, 1 or 0; the server treats any nonzero byte as true.
            byteList.Add((byte)(entity.IsAirBoneResponseEnabled ? 1 : 0));
            byteList.Add((byte)entity.AuditoryBrainstemResponseType);
            byteList.SerializeInts(entity.RealEarCouplerDifferenceFrequencies);
            byteList.SerializeInts(entity.RealEarUnaidedGainFrequencies);
            byteList.SerializeDoubles(entity.NormalizedHearingLossToEstimatedHearingLossTransformLevelsIndBSPL);
            byteList.SerializeInts(entity.NormalizedHearingLossToEstimatedHearingLossTransformFrequenciesHz);
            // The count is taken before the prefix is inserted, so it covers only the payload: a
            // 38-byte payload yields a 42-byte array whose first four bytes hold 38. The server
            // reads this count to know how many bytes to pull before parsing.
            byteList.InsertRange(0, BitConverter.GetBytes(byteList.Count));
            return byteList.ToArray();
        }

        /// <inheritdoc />
        public void InitializeForTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerInsert, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            // Field order mirrors the server's DslioInitializeForTargetGeneration case: patient
            // data, two-byte style, options block, then four spectra.
            var command = new ProxyCommand(ProxyCommandId.DslioInitializeForTargetGeneration, InstanceId);
            command.AddRange(patientData.ToBytes());
            // Style is sent as two bytes, which the server reads back with ReadUint16.
            command.AddRange(BitConverter.GetBytes((ushort)style));
            command.AddRange(SerializeFittingFormulaOptionsToBytes(fittingFormulaOptions));
            command.AddRange(realEarToCouplerInsert.ToBytes());
            command.AddRange(airConductionThresholds.ToBytes());
            command.AddRange(boneConductionThresholds.ToBytes());
            command.AddRange(uncomfortableLevelThresholds.ToBytes());
            command.Send(_stream);
        }

        /// <inheritdoc />
        public void InitializeForMaximumOutputTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioInitializeForMaximumOutputTargetGeneration, InstanceId);
            command.AddRange(patientData.ToBytes());
            // Cast to short here, which is still two bytes and is read by the server with
            // ReadUint16.
            command.AddRange(BitConverter.GetBytes((short)style));
            command.AddRange(SerializeFittingFormulaOptionsToBytes(fittingFormulaOptions));
            command.AddRange(realEarToCouplerDifference.ToBytes());
            command.AddRange(airConductionThresholds.ToBytes());
            command.AddRange(boneConductionThresholds.ToBytes());
            command.AddRange(uncomfortableLevelThresholds.ToBytes());
            command.Send(_stream);
        }

        /// <inheritdoc />
        public void InitializeForThresholdsAndUcls(IPatientData patientData, Style style, BteConnector bteConnector, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum insertRealEarCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioInitializeForThresholdsAndUcls, InstanceId);
            command.AddRange(patientData.ToBytes());
            command.AddRange(BitConverter.GetBytes((short)style));
            // The connector is sent by name only. The server maps the three known names back to
            // their static instances and builds a new connector for any other name.
            command.AddRange(StreamExtensions.ConvertStringToStreamBytes(bteConnector.Name));
            command.AddRange(SerializeFittingFormulaOptionsToBytes(fittingFormulaOptions));
            command.AddRange(realEarToCouplerDifference.ToBytes());
            command.AddRange(insertRealEarCouplerDifference.ToBytes());
            command.AddRange(airConductionThresholds.ToBytes());
            command.AddRange(boneConductionThresholds.ToBytes());
            command.AddRange(uncomfortableLevelThresholds.ToBytes());
            command.Send(_stream);
        }

        /// <inheritdoc />
        public void SetLtassToUserDefined(bool useUserDefinedLtass)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioSetLtassToUserDefined, InstanceId);
            command.AddRange(BitConverter.GetBytes(useUserDefinedLtass));
            command.Send(_stream);
        }

        /// <inheritdoc />
        public void SetSpeechInputLtass(Spectrum ltassSpectrum)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioSetSpeechInputLtass, InstanceId);
            command.AddRange(ltassSpectrum.ToBytes());
            command.Send(_stream);
        }

        /// <inheritdoc />
        public void SetCompressionThreshold(Spectrum compressionThreshold)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioSetCompressionThreshold, InstanceId);
            command.AddRange(compressionThreshold.ToBytes());
            command.Send(_stream);
        }

        /// <inheritdoc />
        public Spectrum CalculateTarget(int inputLevel)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioCalculateTarget, InstanceId);
            command.AddRange(BitConverter.GetBytes(inputLevel));
            command.Send(_stream);
            // The reply spectrum is read from the same stream right after the send, with the
            // command id passed to the read helper.
            return _stream.ReadSpectrum(command.CommandId);
        }

        /// <inheritdoc />
        public Spectrum GetUncomfortableLevelThresholds(CouplerMode couplerMode, Spectrum measuredUncomfortableLevelThresholds)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioGetUncomfortableLevelThresholds, InstanceId);
            // Coupler mode goes as one byte ahead of the spectrum, and the server reads it in that
            // position with ReadSingleByte.
            command.Add((byte)couplerMode);
            command.AddRange(measuredUncomfortableLevelThresholds.ToBytes());
            command.Send(_stream);
            return _stream.ReadSpectrum(command.CommandId);
        }

        /// <inheritdoc />
        public Spectrum GetSplThresholds(CouplerMode couplerMode, Spectrum inputAudiogramSpectrum, Style style)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioGetSplThresholds, InstanceId);
            command.Add((byte)couplerMode);
            command.AddRange(inputAudiogramSpectrum.ToBytes());
            // Style comes after the spectrum here, unlike the initialize commands, matching the
            // server's read order for this command.
            command.AddRange(BitConverter.GetBytes((ushort)style));
            command.Send(_stream);
            return _stream.ReadSpectrum(command.CommandId);
        }

        /// <inheritdoc />
        public Spectrum GetRawCompressionThresholds()
        {
            var command = new ProxyCommand(ProxyCommandId.DslioGetRawCompressionThresholds, InstanceId);
            command.Send(_stream);
            return _stream.ReadSpectrum(command.CommandId);
        }

        /// <inheritdoc />
        public bool IsValidLevel(double level)
        {
            var command = new ProxyCommand(ProxyCommandId.DslioIsValidLevel, InstanceId);
            command.AddRange(BitConverter.GetBytes(level));
            command.Send(_stream);
            return _stream.ReadBool(command.CommandId);
        }
    }
}
