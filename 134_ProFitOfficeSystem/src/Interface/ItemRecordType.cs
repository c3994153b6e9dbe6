namespace ProFit.OfficeSystem.Interface
{
	/// <summary>
	/// Kind of an office-system record. The values are the data type codes the office systems store
	/// with each action (record types are cast to and from those codes): the Noah 3 codes for the
	/// audiogram and the left and right selection and fitting records, the others as the PatientBase
	/// and Noah 4 stores keep them.
	/// </summary>
	public enum ItemRecordType : short
	{
		Unknown						= 0,
		Audiogram					= 1,
		TestAud						= 2,
		TestHint					= 3,
		HAListSettingTest			= 4,
		HAListOptionTest			= 5,
		HAListResultTest			= 6,
		Picture						= 7,
		Client						= 10,
		ClientDetails				= 11,
		ClientInformation			= 12,
		HearingAid					= 129,
		HearingAidOppositeSide		= 130,
		Fitting						= 131,
		FittingOppositeSide			= 132,
		Journal						= 133,
		Measurement					= 134,
		MeasurementOppositeSide		= 135,
		FittingSession				= 136,
		TherapyProtocol				= 137,
		ModuleSpecificData			= 138,
		ConverterMetaData			= 139,
		CustomGeminiData			= 140,
		ButtonInvocationFlag		= 141,
		ModuleActive				= 142,
		IRT_Audiogram				= 200,
		IRT_FittingSetBegin			= 201,
		IRT_FittingSetEnd			= 202,
		IRT_SelectionBegin			= 203,
		IRT_SelectionEnd			= 204,
	}
}
