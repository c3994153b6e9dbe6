/*
 * Two fixed spectrum providers. Both give Broadband24 for the MECO spectrum and Broadband100 for
 * the input spectrum. They differ only in the EA model input definition, which is Broadband24 here
 * and Broadband100 in FourSegmentModelSpectrumProvider.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
	public class FourSegmentChannelCentersModelSpectrumProvider : IModelSpectrumProvider
	{
		public SpectrumDefinition GetMECOSpectrumDefinition()
		{
			return SpectrumDefinition.Broadband24;
		}

		public SpectrumDefinition GetInputSpectrumDefinition()
		{
			return SpectrumDefinition.Broadband100;
		}

		public SpectrumDefinition GetEAModelInputSpectrumDefinition()
		{
			return SpectrumDefinition.Broadband24;
		}
	}

	public class FourSegmentModelSpectrumProvider : IModelSpectrumProvider
	{
		public SpectrumDefinition GetMECOSpectrumDefinition()
		{
			return SpectrumDefinition.Broadband24;
		}

		public SpectrumDefinition GetInputSpectrumDefinition()
		{
			return SpectrumDefinition.Broadband100;
		}

		public SpectrumDefinition GetEAModelInputSpectrumDefinition()
		{
			return SpectrumDefinition.Broadband100;
		}
	}
}
