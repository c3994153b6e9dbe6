/*
 * Per-preset variant of the preset movement listener, scoped by its own preset index.
 */
using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.Framework
{
	public interface IPresetMovementListenerPreset : IHasPresetIndex
	{
		IDisposable BeginPresetMovementTransaction();
		
		bool IsPresetMovementInProgress { get; }
	}
}
