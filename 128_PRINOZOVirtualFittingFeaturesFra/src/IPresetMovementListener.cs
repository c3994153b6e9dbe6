/*
 * Lets callers mark a preset movement as in progress through a disposable transaction.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Framework
{
	public interface IPresetMovementListener
	{
		IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal);

        bool IsPresetMovementInProgress { get; }

        bool IsCopyFromExternal { get; }
    }
}
