/*
 * Wraps an AudiogramSpectrum for serialization as a plain point list. Reading SerializationEntity
 * copies the points out, and writing it rebuilds the spectrum. A null or empty list is stored as a
 * null spectrum, so the spectrum constructor's empty check is never reached.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	internal class AudiogramSpectrumEntity
	{
		public AudiogramSpectrumEntity(AudiogramSpectrum audiogramSpectrum)
		{
			AudiogramSpectrum = audiogramSpectrum;
		}

		public AudiogramSpectrumEntity()
		{
		}

		internal AudiogramSpectrum AudiogramSpectrum { get; set; }

		[JsonProperty]
		[YAXSerializableField]
		internal List<AudiogramPoint> SerializationEntity
		{
			get { return AudiogramSpectrum?.Points?.ToList(); }
			set
			{
				if (value != null && value.Count > 0)
				{
					AudiogramSpectrum = new AudiogramSpectrum(value);
				}
				else
				{
					AudiogramSpectrum = null;
				}
			}
		}
	}
}
