/*
 * Presents a PatientBase action's data type as IDataType, reading each value live from the action.
 */
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase
{
	public class PatientBaseDataTypeWrapper : IDataType
	{
		public PatientBaseDataTypeWrapper(IPatientBaseAction action)
		{
			_action = action;
		}

		public short Code
		{
			get
			{
				return _action.DataType.Code;
			}
		}

		public short Format
		{
			get
			{
				return _action.DataType.Format;
			}
			set
			{
				// The data type is replaced as a whole, not edited. Each setter builds a new
				// object that copies the other two current values, so setting Format keeps Code
				// and FormatExt.
				_action.DataType = new PatientBaseDataType { Code = Code, Format = value, FormatExt = FormatExt };
			}
		}

		public short FormatExt
		{
			get
			{
				return _action.DataType.FormatExt;
			}

			set
			{
				_action.DataType = new PatientBaseDataType { Code = Code, Format = Format, FormatExt = value };
			}
		}

		private IPatientBaseAction _action;
	}
}
