/*
 * Keeps the touch-tone enable adjustment in step with two optional source adjustments. Each Apply
 * call sets it true when either source is true, and false otherwise.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.TouchToneOnDemand.Rules
{
	public class SetT2EnabledRule
	{
		private readonly IAdjustment<bool> _isTouchToneEnabled;
		private readonly IAdjustment<bool> _isTouchToneOnDemandEnabled;
		private readonly IAdjustment<bool> _isTouchToneRemoteControlEnabled;

		public SetT2EnabledRule( IAdjustment<bool> isTouchToneEnabled, IAdjustment<bool> isTouchToneOnDemandEnabled, IAdjustment<bool> isTouchToneRemoteControlEnabled)
		{
			_isTouchToneEnabled = isTouchToneEnabled.ThrowIfNull(nameof(isTouchToneEnabled));
			// Either source may be null, and Apply treats a null source as false. With both null
			// the target becomes false.
			_isTouchToneOnDemandEnabled = isTouchToneOnDemandEnabled;
			_isTouchToneRemoteControlEnabled = isTouchToneRemoteControlEnabled;
		}

		public void Apply()
		{
			_isTouchToneEnabled.Position = ( _isTouchToneOnDemandEnabled?.Position ?? false ) || (_isTouchToneRemoteControlEnabled?.Position ?? false);
		}
	}
}
