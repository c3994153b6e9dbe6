/*
 * Base view model for a checkbox that can be set per side or for both sides at once. Its nullable
 * values are null when a side is unsupported or when the two sides disagree. Subclasses override
 * LeftState and RightState to reach real storage, and the public visible properties only forward
 * to them when that side is supported.
 */
using System.ComponentModel;

namespace ProFit.Application.TechnicalToolbox.ModelingView
{
	public class BinauralCheckBoxViewModel : INotifyPropertyChanged
	{
		public string Identifier { get; set; }
		public string Name { get; set; }

		public bool IsRightSupported { get; set; }

		public bool IsLeftSupported { get; set; }
		public bool IsBinauralSupported => IsRightSupported && IsLeftSupported;
		public bool IsEitherSideSupported => IsRightSupported || IsLeftSupported;

		public bool? IsRightVisible
		{
			get => IsRightSupported
				? (bool?)RightState
				: null;
			set
			{
				if (IsRightSupported && value.HasValue)
				{
					RightState = value.Value;
				}
			}
		}
		public bool? IsLeftVisible
		{
			get => IsLeftSupported
				? (bool?)LeftState
				: null;
			set
			{
				if (IsLeftSupported && value.HasValue)
				{
					LeftState = value.Value;
				}
			}
		}
		/// <summary>
		/// Example: with both sides supported, left true and right false gives null, an
		/// indeterminate box. With only right supported it gives the right value, and with neither
		/// supported it gives false.
		/// </summary>
		public bool? IsBinauralVisible
		{
			get =>
				IsBinauralSupported
					? (IsRightVisible == IsLeftVisible)
						? IsRightVisible
						: null
					: (IsRightSupported)
						? IsRightVisible
						: (IsLeftSupported)
							? IsLeftVisible
							: false;
			set 
			{
				// Writing null changes neither side.
				if (value.HasValue)
				{
					SetBinauralState(value.Value);
				}
			}
		}

		/// <summary>
		/// The default auto-properties store the value only here and raise no change notification.
		/// </summary>
		protected virtual bool LeftState
		{
			get;
			set;
		}

		protected virtual bool RightState
		{
			get;
			set;
		}

		protected virtual void SetBinauralState( bool value )
		{
			IsRightVisible = value;
			IsLeftVisible = value;
		}

		protected void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
