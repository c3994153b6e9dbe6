/*
 * Wraps a protocol number from the service's module record as an IProtocol.
 */
using System.Runtime.Versioning;
using ProFit.OfficeSystem.Noah4;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
	[SupportedOSPlatform("windows")]
	internal class Noah4ZendavexProtocol(short number) : IProtocol
	{
		public short Number { get; } = number;
	}
}
