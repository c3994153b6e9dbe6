/*
 * Reads a given number of control parcels from a DFU package file on the device and returns the
 * raw bytes. Unlike the other commands here, this class receives its factory and processor through
 * the constructor instead of the NeedsDependency attribute.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadDfuPackageV1 instead.")]
	public class ReadDfuPackageControlParcelsFileCommand : IReadDfuPackageControlParcelsFileCommand, IHasCommandCode, IHasCapabilityBit
	{
		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly IReadDfuPackageControlParcelsFileCommandFactory _commandFactory;
		
		
#region IHasCommandCode, IHasCapabilityBit

		public Byte CommandCode
		{
			get { return _commandFactory.CommandCode; }
		}


		public Int32 CapabilityBitIndex
		{
			get { return _commandFactory.CapabilityBitIndex; }
		}

#endregion // IHasCommandCode

		
		/// <summary>
		/// Both arguments pass through ThrowIfNull before being stored, so a missing dependency is
		/// reported at construction rather than on the first read.
		/// </summary>
		public ReadDfuPackageControlParcelsFileCommand(IReadDfuPackageControlParcelsFileCommandFactory commandFactory, IPiccoloCommandProcessor commandProcessor)
		{
			_commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
			_commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
		}
		
		/// <summary>
		/// Not async: an exception thrown by CreateCommand reaches the caller directly, while
		/// processor failures arrive in the returned task. The parcel count goes to the factory
		/// unchecked.
		/// </summary>
		public Task<Byte[]> ReadDfuControlParcelsFileCommandAsync(Int32 numberOfControlParcelsToRead)
		{
			IPiccoloCommand<Byte[]> command = _commandFactory.CreateCommand(numberOfControlParcelsToRead);
			return _commandProcessor.ExecuteCommandAsync(command);
		}
	}
}
