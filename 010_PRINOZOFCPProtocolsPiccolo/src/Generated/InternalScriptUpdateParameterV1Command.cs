/*
 * Builds, sends and parses the command that updates one script parameter. UpdateParameterAsync
 * calls CreateCommand, which range-checks the arguments and wraps the ToBytes payload for service
 * 0xF0. The command is then run through the injected command processor with no capability check.
 * FromBytes reverses the ToBytes layout: cmdId at offset 0, contextId at 1–2, parameterId at 3–4,
 * a flag byte at 5 and value at 6–9.
 */
#pragma warning disable 1591
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <remarks>
	/// - Version: 1
	/// - Max Firmware: NotSupported
	/// - Min Firmware: 8698 ?
	/// </remarks>
	internal class InternalScriptUpdateParameterV1Command : IInternalScriptUpdateParameterV1Command
	{
		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger       _logger;
		
		public InternalScriptUpdateParameterV1Command(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger          = logger;
		}
		
		public Task UpdateParameterAsync(ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
		{
			var command = CreateCommand(contextId, parameterId, signed, floatConversion, value);
			
			_logger?.Debug($"Executing ScriptUpdateParameterV1(contextId: {contextId}, parameterId: {parameterId}, signed: {signed}, floatConversion: {floatConversion}, value: {value})");
			
			// Does not throw if unsupported; do this yourself as needed.
			return _commandProcessor.ExecuteCommandAsync(command, default);
		}
		
		public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
		{
			contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);
			parameterId.ThrowIfOutOfBounds(nameof(parameterId), (ushort)0, (ushort)65535);
			// The range -32..31 is exactly what a signed 6-bit field holds, which is the width
			// ToBytes gives floatConversion in the flag byte.
			floatConversion.ThrowIfOutOfBounds(nameof(floatConversion), (sbyte)-32, (sbyte)31);
			value.ThrowIfOutOfBounds(nameof(value), (uint)0, (uint)4294967295);
			
			_logger?.Debug($"Creating ScriptUpdateParameterV1(contextId: {contextId}, parameterId: {parameterId}, signed: {signed}, floatConversion: {floatConversion}, value: {value})");
			
			return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				(PiccoloServiceType) ServiceId,
				ToBytes(contextId, parameterId, signed, floatConversion, value),
				_isProgrammingLockRequired
			);
		}

		public static byte ServiceId { get; } = 0xF0;
		public static byte CmdId { get; } = 80;
		
		// byte:cmdId,ushort:contextId,ushort:parameterId,bit:signed,5#bit,6#int:floatConversion,uint:value
		public static IReadOnlyList<byte> ToBytes(ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value)
		{
			// The leading 80 must match CmdId, because FromBytes rejects any buffer whose first
			// byte differs.
			var bytes = new List<byte> { 80 };
			
			bytes.AddRange(contextId.ToBigEndianBytes(2));
			bytes.AddRange(parameterId.ToBigEndianBytes(2));
			byte signedValue = 0;
			if (signed)
			{
				// Bit 1 carries the signed flag, and bit 0 stays clear.
				signedValue |= 0b0000_0010;
			}
			// The sbyte is promoted to int, so the shifts act as a net left shift of 2. This puts
			// the six-bit value in bits 2–7, and the byte cast drops the sign bits. For example,
			// -1 becomes 0xFC, or 0xFE when signed is set.
			signedValue |= (byte) (floatConversion << 2 << 6 >> 6);
			
			bytes.Add(signedValue);
			bytes.AddRange(value.ToBigEndianBytes(4));
			
			return bytes;
		}

		public static (ushort contextId, ushort parameterId, bool signed, sbyte floatConversion, uint value) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array![bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			
			var contextId = bytes.GetUInt16(1, true);
			var parameterId = bytes.GetUInt16(3, true);
			var signed = (bytes.Array![bytes.Offset + 5] & 0b0000_0010) != 0;
			// Masking to 0xFC and casting to sbyte before shifting right by 2 sign-extends the
			// value. For example, 0xFC becomes -4 and then -1, which round-trips the ToBytes
			// encoding.
			var floatConversion = (sbyte) ((sbyte) (bytes.Array![bytes.Offset + 5] & 0b1111_1100) >> 2);
			var value = bytes.GetUInt32(6, true);
			
			// Any bytes beyond the fixed 10-byte payload are returned as remainingBytes so the
			// caller can parse what follows.
			remainingBytes = bytes.Count <= 10
				? PiccoloProtocolExtensions.EmptyByteArray
				: bytes.Skip(10);
			
			return (
				contextId,
				parameterId,
				signed,
				floatConversion,
				value
			);
		}
		
	}
}
