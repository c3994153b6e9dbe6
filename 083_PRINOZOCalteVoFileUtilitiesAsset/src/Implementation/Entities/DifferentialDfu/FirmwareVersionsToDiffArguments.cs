/*
 * JSON shapes for diff input: each entry pairs one targetPath with a list of sourcePaths, and the
 * list type wraps those entries under FirmwareVersionsToDiff and carries serializable entity
 * version 1.
 */
using System.Collections.Generic;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities.DifferentialDfu
{
	public class FirmwareVersionsToDiffArguments
	{
		[JsonProperty("targetPath")]
		public string TargetPath { get; set; }

		[JsonProperty("sourcePaths")]
		public List<string> SourcePaths { get; set; }
	}

	[SerializableEntityVersion(1)]
	public class FirmwareVersionsToDiffArgumentsList
	{
		[JsonProperty("FirmwareVersionsToDiff")]
		public List<FirmwareVersionsToDiffArguments> FirmwareVersionsToDiff { get; set; }
	}
}
