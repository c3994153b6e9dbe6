using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using System.Windows.Input;
using System.ComponentModel;
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// The following is an aggregate BooleanAdjustmentViewModel that watches
	/// the Left and Right adjustment VMs to determine if it is selected or not.
	/// This representation is used to display only one GUI element to the user. 
	/// </summary>
	public class BinauralBooleanAdjustmentViewModel : BaseNotifyPropertyChanged, IBooleanAdjustmentViewModel, INotifyPropertyChanged, IDisposable
	{
		private readonly IBooleanAdjustmentViewModel _rightAdjustmentVM;
		private readonly IBooleanAdjustmentViewModel _leftAdjustmentVM;
		private readonly IAdjustmentMediator<bool> _mediator;

		public BinauralIsSelectedMode BinauralSelectionMode { get; set; }
		
		/// <summary>
		/// Default behavior will set binaural to AND mode, with IsSelected being true only if both contexts are selected.
		/// Setting either will set synchronized ears.
		/// </summary>
		public BinauralBooleanAdjustmentViewModel(
            IAdjustmentMediator<bool> mediator,
            IBooleanAdjustmentViewModel rightContext,
            IBooleanAdjustmentViewModel leftContext)
		{
			_mediator = mediator;
			_rightAdjustmentVM = rightContext;
			_leftAdjustmentVM = leftContext;
			// These subscriptions keep the aggregate view model alive while either ear view model
			// is alive, so Dispose must be called to unhook them.
			_rightAdjustmentVM.PropertyChanged += AdjustmentViewModel_PropertyChanged;
			_leftAdjustmentVM.PropertyChanged += AdjustmentViewModel_PropertyChanged;

			// By default, AND mode will be enabled.
			BinauralSelectionMode = BinauralIsSelectedMode.AND;
		}

		/// <summary>
		/// This constructor allows you to specify the functionality of the setter and getter of the IsSelected property.
		/// </summary>
		public BinauralBooleanAdjustmentViewModel(
            IAdjustmentMediator<bool> mediator,
            IBooleanAdjustmentViewModel rightContext,
            IBooleanAdjustmentViewModel leftContext,
            BinauralIsSelectedMode selectionMode) : this(mediator, rightContext, leftContext)
		{
			BinauralSelectionMode = selectionMode;
		}

		/// <summary>
		/// Forwards only the properties this aggregate derives from the ears, under the same names,
		/// so bindings on the combined control refresh when either ear changes.
		/// </summary>
		private void AdjustmentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var propertyName = e.PropertyName;
			switch (propertyName)
			{
				case nameof(IsEnabled):
				case nameof(IsPreviewed):
				case nameof(IsSelected):
				case nameof(SelectedPositionString):
					OnPropertyChanged(e.PropertyName);
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// The combined control counts as enabled or active when either ear is.
        /// </summary>
        public bool IsAdjustmentActive => _rightAdjustmentVM.IsAdjustmentActive || _leftAdjustmentVM.IsAdjustmentActive;


        public bool IsEnabled
		{
			get { return _rightAdjustmentVM.IsEnabled || _leftAdjustmentVM.IsEnabled; }
		}

		public bool IsSelected
		{
			get
			{
				bool value;
				// AND is true only when both ears are selected; any other mode falls back to OR,
				// true when either ear is selected.
				switch (BinauralSelectionMode)
				{
					case BinauralIsSelectedMode.AND:
						value = _rightAdjustmentVM.IsSelected && _leftAdjustmentVM.IsSelected;
						break;
					default:
						value = _rightAdjustmentVM.IsSelected || _leftAdjustmentVM.IsSelected;
						break;
				}
				return value;
			}
			set
			{
				// The setter does not store anything; the getter reflects the new value only after
				// the mediator updates the ear view models and they raise PropertyChanged.
				_mediator.SetIsSelected(FittingSide.Binaural, value);
			}
		}

		private ICommand _setIsSelectedCommand;
		public ICommand SetIsSelectedCommand
		{
			get
			{
				if (_setIsSelectedCommand == null)
				{
					_setIsSelectedCommand = new DelegateCommand<bool>(parameter =>
					{
						IsSelected = parameter;
					});
				}
				return _setIsSelectedCommand;
			}
		}

		public bool IsPreviewed
		{
			get { return _mediator.IsPreviewed(FittingSide.Binaural); }
			set { _mediator.SetIsPreviewed(FittingSide.Binaural, value); }
		}

		/// <summary>
		/// The name comes only from the right ear, so the right view model must not be null here.
		/// </summary>
		public string Name
		{
			get { return _rightAdjustmentVM.Name; }
		}

		public string SelectedPositionString
		{
			// Uses the right ear's string and falls back to the left ear only when the right one
			// is null.
			get { return _rightAdjustmentVM?.SelectedPositionString ?? _leftAdjustmentVM?.SelectedPositionString; }
		}

		public string ToolTip
		{
			get
			{
				// A non-empty binaural tooltip overrides the per-ear tooltip, and the right ear's
				// tooltip wins otherwise.
				if (string.IsNullOrEmpty(BinauralToolTip))
				{
					return (_rightAdjustmentVM != null) ? _rightAdjustmentVM.ToolTip : _leftAdjustmentVM.ToolTip;
				}
				return BinauralToolTip;
			}
		}

		private string _binauralToolTip;
		public string BinauralToolTip
		{
			get
			{
				return _binauralToolTip;
			}
			set
			{
				_binauralToolTip = value;
			}
		}

        public void Dispose()
        {
            _rightAdjustmentVM.PropertyChanged -= AdjustmentViewModel_PropertyChanged;
            _leftAdjustmentVM.PropertyChanged -= AdjustmentViewModel_PropertyChanged;
        }
	}
}
