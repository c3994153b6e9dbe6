using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	/// <summary>
	/// Contains various spectra of an audiogram.
	/// </summary>
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public class Audiogram : IAudiogram
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Audiogram"/> class.
		/// </summary>
		public Audiogram()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Audiogram"/> class.
		/// </summary>
		/// <param name="sourceAudiogram">The audiogram data to use to initialize this instance with.</param>
		public Audiogram(IAudiogram sourceAudiogram)
		{
			// The three spectra are assigned by reference, not copied, so this instance shares
			// them with the source.
			this.AirConductionThresholds = sourceAudiogram.AirConductionThresholds;
			this.BoneConductionThresholds = sourceAudiogram.BoneConductionThresholds;
			this.UncomfortableLevel = sourceAudiogram.UncomfortableLevel;
		}

		/// <summary>
		/// Gets or sets the air conduction thresholds spectrum.
		/// </summary>
		/// <value>The air conduction thresholds spectrum.</value>
		public AudiogramSpectrum AirConductionThresholds { get; set; }

		/// <summary>
		/// Gets or sets the bone conduction thresholds spectrum.
		/// </summary>
		/// <value>The bone conduction thresholds spectrum.</value>
		public AudiogramSpectrum BoneConductionThresholds { get; set; }

		/// <summary>
		/// Gets or sets the uncomfortable listening levels spectrum.
		/// </summary>
		/// <value>The uncomfortable listening levels spectrum.</value>
		public AudiogramSpectrum UncomfortableLevel { get; set; }

		/// <summary>
		/// Gets or sets the serialization entity.
		/// </summary>
		/// <value>
		/// The serialization entity.
		/// </value>
		[Newtonsoft.Json.JsonProperty]
		[YAXSerializableField]
		internal AudiogramEntity SerializationEntity
		{
			get
			{
				// When all three spectra are null, the entity is null, so an empty audiogram is
				// written as null rather than as empty parts.
				if (this.AirConductionThresholds == null && this.BoneConductionThresholds == null &&
				    this.UncomfortableLevel == null)
				{
					return null;
				}

				// When only some spectra are null, each part is still wrapped in a new entity; how
				// a null spectrum inside an entity is stored depends on AudiogramSpectrumEntity.
				return new AudiogramEntity(new AudiogramSpectrumEntity(this.AirConductionThresholds),
					new AudiogramSpectrumEntity(this.BoneConductionThresholds),
					new AudiogramSpectrumEntity(this.UncomfortableLevel));
			}

			set
			{
				// A null entity, or a null part within it, sets the matching spectrum to null, so
				// reading a saved empty audiogram clears every spectrum.
				this.AirConductionThresholds = value?.AirConductionThresholds?.AudiogramSpectrum;
				this.BoneConductionThresholds = value?.BoneConductionThresholds?.AudiogramSpectrum;
				this.UncomfortableLevel = value?.UncomfortableLevel?.AudiogramSpectrum;
			}
		}
	}

	/// <summary>
	/// Serialization component for <see cref="Audiogram"/> class.
	/// </summary>
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	internal class AudiogramEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AudiogramEntity"/> class.
		/// </summary>
		/// <param name="airConductionThresholds">The air conduction thresholds.</param>
		/// <param name="boneConductionThresholds">The bone conduction thresholds.</param>
		/// <param name="uncomfortableLevel">The uncomfortable level.</param>
		public AudiogramEntity(AudiogramSpectrumEntity airConductionThresholds,
			AudiogramSpectrumEntity boneConductionThresholds,
			AudiogramSpectrumEntity uncomfortableLevel)
		{
			this.AirConductionThresholds = airConductionThresholds;
			this.BoneConductionThresholds = boneConductionThresholds;
			this.UncomfortableLevel = uncomfortableLevel;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AudiogramEntity"/> class.
		/// </summary>
		public AudiogramEntity()
		{
		}

		/// <summary>
		/// Gets or sets the air conduction thresholds spectrum.
		/// </summary>
		/// <value>The air conduction thresholds spectrum.</value>
		[Newtonsoft.Json.JsonProperty]
		[YAXSerializableField]
		internal AudiogramSpectrumEntity AirConductionThresholds { get; set; }

		/// <summary>
		/// Gets or sets the bone conduction thresholds spectrum.
		/// </summary>
		/// <value>The bone conduction thresholds spectrum.</value>
		[Newtonsoft.Json.JsonProperty]
		[YAXSerializableField]
		internal AudiogramSpectrumEntity BoneConductionThresholds { get; set; }

		/// <summary>
		/// Gets or sets the uncomfortable listening levels spectrum.
		/// </summary>
		/// <value>The uncomfortable listening levels spectrum.</value>
		[Newtonsoft.Json.JsonProperty]
		[YAXSerializableField]
		internal AudiogramSpectrumEntity UncomfortableLevel { get; set; }
	}
}
