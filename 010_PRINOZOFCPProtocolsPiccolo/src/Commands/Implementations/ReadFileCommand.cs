/*
 * Reads a byte range of a file on the device. The offset and length go into the command built by
 * the injected factory, and the processor's execution of that command returns the bytes.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A class that can read the selected file
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadFileV1 instead.")]
	public class ReadFileCommand : IReadFileCommand, IHasCommandCode, IHasCapabilityBit
	{
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadFileCommandFactory _commandFactory;

		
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

		
		// Reads the desired file
		public async Task<Byte[]> ReadFileAsync(Int32 byteOffset, Int32 length)
		{
			// byteOffset and length are handed to the factory exactly as given; this class
			// performs no range check on either.
			IPiccoloCommand<Byte[]> command = _commandFactory.CreateCommand(byteOffset, length);

			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}
	}
}
