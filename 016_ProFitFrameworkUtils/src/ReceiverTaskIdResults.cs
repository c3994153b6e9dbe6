using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.ReceiverID;

namespace ProFit.Framework.Utils
{
	/// <summary>
	/// Receiver ID Task Results Data Container
	/// </summary>
	public class ReceiverTaskIdResults
	{

		/// <summary>
		/// Receiver ID Task Results Data Container constructor
		/// </summary>
		/// <param name="status">Identification task's message status.</param>
		/// <param name="receiverType"><see cref="RICReceiverType"/> value that represents an Acoustic 
		/// or Inductive RIC receiver model type.</param>
		/// <param name="output">volume trim table set point.</param>
		/// <param name="gain">gain adjust table set point.</param>
		/// <param name="side">Port side (Right or Left).</param>
		/// <param name="ricCableSize">RIC cable wire name.</param>
		/// <param name="a2DCount1">A2D count 1 value</param> 
		/// <param name="a2DCount2">A2D count 2 value</param>
		/// <param name="sensitivity">Spectrum of enum type SensitivityFrequencyResponse</param>
		/// <param name="inwardFacingMicrophoneSensitivity">Spectrum of enum type SensitivityFrequencyResponse</param>
		public ReceiverTaskIdResults(
			RICReceiverType receiverType,
			int output, 
			int gain, 
			Side side, 
			int? ricCableSize,
			ResistiveIDStatus status,
			int a2DCount1 = 0, 
			int a2DCount2 = 0, 
			Spectrum? sensitivity = null, 
			Spectrum? inwardFacingMicrophoneSensitivity = null)
		{
			// The constructor stores every argument as given; nothing is range-checked here, so
			// callers own the validity of output, gain and cable size.
			ReceiverType = receiverType;
			Output = output;
			Gain = gain;
			Side = side;
			RicCableSize = ricCableSize;
			Status = status;
			A2DCount1 = a2DCount1;
			A2DCount2 = a2DCount2;
			ReceiverSensitivity = sensitivity;
			InwardFacingMicrophoneSensitivity = inwardFacingMicrophoneSensitivity;
		}

		/// <summary>
		/// HasDefaultValues reports true only when both A2D counts equal this value; the
		/// constructor defaults of 0 therefore never count as default values.
		/// </summary>
		private const int DefaultRIDCountValue = 511;
		/// <summary>
		/// RIC receiver model type.
		/// </summary>
		public RICReceiverType ReceiverType { get; }

		/// <summary>
		/// Volume trim table set point
		/// </summary>
		public int Output { get; }

		/// <summary>
		/// Gain Adjust table set point
		/// </summary>
		public int Gain { get; }

		/// <summary>
		/// Side specified (left vs. right)
		/// </summary>
		public Side Side { get; }

		/// <summary>
		/// RIC cable wire name (50-100) for Simplex receivers
		/// </summary>
		public int? RicCableSize { get; }

		/// <summary>
		/// Status returned by firmware after receiver identification task
		/// </summary>
		public ResistiveIDStatus Status { get; }
		
		/// <summary>
		/// A2D count 1 value
		/// </summary>
		public int A2DCount1 { get; }

		/// <summary>
		/// A2D count 2 value
		/// </summary>
		public int A2DCount2 { get; }

		/// <summary>
		/// Spectrum of SensitivityFrequencyResponse with at least 16 numbers representing 
		/// approximate frequency response of the receiver
		/// </summary>
		public Spectrum? ReceiverSensitivity { get; }

		/// <summary>
		/// Spectrum of SensitivityFrequencyResponse with at least 16 numbers representing 
		/// approximate frequency response of the inward facing microphone
		/// </summary>
		public Spectrum? InwardFacingMicrophoneSensitivity { get; }

		/// <summary>
		/// Flag to indicate that the A2DRIDs are set to default values.
		/// </summary>
		public bool HasDefaultValues => A2DCount1 == DefaultRIDCountValue && A2DCount2 == DefaultRIDCountValue;
	}
}
