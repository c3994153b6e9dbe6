/*
 * Gives preset-holding components a Presets collection that is built once in the constructor from
 * the supplied presets. The argument passes through ThrowIfNull before the collection is created.
 */
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	/// <summary>
	/// Base implementation of <see cref="IHasPresets{TPreset}"/> interface.
	/// </summary>
	public abstract class ComponentWithPresetsBase<TPreset> : IHasPresets<TPreset>
		where TPreset : IHasPresetIndex
	{
		protected ComponentWithPresetsBase(IEnumerable<TPreset> presets)
		{
			presets.ThrowIfNull(nameof(presets));

			Presets = new PresetCollection<TPreset>(presets);
		}

		[SubMembersNeedDependencies]
		[FulfillsDependencies]
		public IPresetCollection<TPreset> Presets { get; }
	}
}
