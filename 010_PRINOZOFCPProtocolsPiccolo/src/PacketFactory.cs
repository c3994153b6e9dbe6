using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <inheritdoc/>
    public class PacketFactory : IPacketFactory
	{
		/// <summary>
		/// Used only for services that have no entry in the per-service size map.
		/// </summary>
		private readonly int _defaultMaxPayloadPerServiceSize;
		private readonly IReadOnlyDictionary<PiccoloServiceType, int> _maxPayloadSizes;

		/// <summary>
		/// Initializes a new instance of the <see cref="PacketFactory"/> class.
		/// </summary>
		/// <param name="maxPayloadSizes">The maximum payload size for each service.</param>
		/// <param name="defaultMaxPayloadPerServiceSize">The default maximum payload per service.</param>
		public PacketFactory(
			IReadOnlyDictionary<PiccoloServiceType, int> maxPayloadSizes,
			int defaultMaxPayloadPerServiceSize)
		{
			// A maximum of at least one byte keeps every pass of the packing loop moving forward.
			this._defaultMaxPayloadPerServiceSize = defaultMaxPayloadPerServiceSize.ThrowIfLessThan(nameof(defaultMaxPayloadPerServiceSize), 1);
			this._maxPayloadSizes = maxPayloadSizes;
		}

		/// <inheritdoc/>
		public IReadOnlyCollection<Packet> CreatePackets(IEnumerable<IPiccoloCommand> commands)
		{
			var commandsList = commands.ThrowIfNullOrEmpty(nameof(commands)).AsReadOnlyCollection();
			// All commands must share one service, because the headers are built from each
			// command's service.
			var piccoloService = GetPiccoloService(commandsList);

			var totalBytesStored = 0;
			var packets = new List<Packet>(commandsList.Count * 2);
			var commandsEnumerator = commandsList.GetPeekableEnumerator();
			var desiredPacketPayloadSize = GetMaxPayloadSize(piccoloService);
			// Only the first payload's capacity is capped at 0xF7; later payloads use the full
			// maximum.
			var payload = new List<byte>(Math.Min(0xF7, desiredPacketPayloadSize));

			while (commandsEnumerator.HasNext())
			{
				var command = commandsEnumerator.TryPeek().Value;

				// totalBytesStored is the offset within the current command, so a command larger
				// than a packet continues in the next packet where it stopped.
				totalBytesStored += CopyTo(command.CommandBytes, payload, totalBytesStored, desiredPacketPayloadSize);

				// Check to see if the entire command has been transmitted.  If it has, advance the
				// commandsEnumerator and set totalBytesStored = 0.  When the loop comes back
				// around, it will operate on the new command.  Otherwise, leave
				// the loop where it is so the next packet gets the remainder of the
				// command's bytes.
				if (totalBytesStored == command.CommandBytes.Count)
				{
					// Advancing here means the packet check below already sees whether any command
					// remains, which sets the flow-control flag.
					commandsEnumerator.MoveNext();
				}

				// See if we have filled up our packet, or have run out of commands.
				if (desiredPacketPayloadSize == payload.Count || !commandsEnumerator.HasNext())
				{
					var moreCommandsToSend = commandsEnumerator.HasNext();

					// Yes.  Create a packet for the payload and start a new packet.
					var header = new PacketHeader(command.Service, payload.Count, moreCommandsToSend);

					packets.Add(new Packet(header, payload));
					// A new list is needed because the packet keeps the old list by reference.
					payload = new List<byte>(desiredPacketPayloadSize);
				}

				// If totalBytesStored = commandBytes.Count, then the whole command has been sent.
				// In this case, when the loop comes back around,
				// we'll operate on the new command, and totalBytesStored will be set to 0.
				// Otherwise, we leave totalBytesStored where it is, so the next packet gets
				// the remainder of the command.
				totalBytesStored %= command.CommandBytes.Count;
			}

			return packets;
		}

		private static PiccoloServiceType GetPiccoloService(IReadOnlyCollection<IPiccoloCommand> commands)
		{
			var service = commands.First().Service;

			foreach (var command in commands)
			{
				if (command.Service != service)
				{
					throw new InvalidOperationException(FormattableString.Invariant($"Cannot form a request combining commands from different Piccolo services {service} and {command.Service}."));
				}
			}

			return service;
		}

		private static int CopyTo(IReadOnlyList<byte> source, IList<byte> destination, int sourceIndex, int maximumDestinationSize)
		{
			var startingSourceIndex = sourceIndex;
			// Stops at the end of the source or when the destination is full, whichever comes
			// first.
			for (; sourceIndex < source.Count && destination.Count < maximumDestinationSize; sourceIndex++)
			{
				destination.Add(source[sourceIndex]);
			}

			var numberOfBytesCopied = sourceIndex - startingSourceIndex;
			return numberOfBytesCopied;
		}

		private int GetMaxPayloadSize(PiccoloServiceType piccoloService)
		{
			// Use the configured value for this service, if any, and the default value if not configured
			if (this._maxPayloadSizes.TryGetValue(piccoloService, out int value))
			{
				return value;
			}

			return this._defaultMaxPayloadPerServiceSize;
		}
	}
}
