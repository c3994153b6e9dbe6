/*
 * Presents a right and a left nullable-boolean adjustment view model as one binaural control.
 * Reads combine the two sides: IsEnabled and IsAdjustmentActive are true if either side is, and
 * IsSelected is the shared value or null when the sides disagree. Writes to IsSelected and
 * IsPreviewed do not touch the sides; they go to the mediator with FittingSide.Binaural. The
 * constructor subscribes to both sides' PropertyChanged and re-raises selected names, and Dispose
 * must be called to detach those handlers.
 */
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// The following is an aggregate NullableBooleanAdjustmentViewModel that watches
	/// the Left and Right adjustment VMs to determine if it is selected or not.
	/// This representation is used to display only one GUI element to the user. 
	/// </summary>
	public class BinauralNullableBooleanAdjustmentViewModel : INullableBooleanAdjustmentViewModel, INotifyPropertyChanged, IDisposable
	{
		private readonly INullableBooleanAdjustmentViewModel _rightAdjustmentVM;
		private readonly INullableBooleanAdjustmentViewModel _leftAdjustmentVM;
		/// <summary>
		/// Receives every write of selection and preview state made through this aggregate.
		/// </summary>
		private readonly IAdjustmentMediator<bool?> _mediator;

        public BinauralNullableBooleanAdjustmentViewModel(
            IAdjustmentMediator<bool?> mediator,
            INullableBooleanAdjustmentViewModel rightContext,
            INullableBooleanAdjustmentViewModel leftContext)
        {
            _mediator = mediator;
            _rightAdjustmentVM = rightContext;
            _leftAdjustmentVM = leftContext;
            // Each side's event keeps a reference to this object until Dispose removes the
            // handlers.
            _rightAdjustmentVM.PropertyChanged += AdjustmentViewModel_PropertyChanged;
            _leftAdjustmentVM.PropertyChanged += AdjustmentViewModel_PropertyChanged;
        }
        private void AdjustmentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var propertyName = e.PropertyName;
			// Only these three names are re-raised, unchanged, so bindings on the aggregate
			// re-read the combined getters; any other side property raises nothing here.
			switch (propertyName)
			{
				case nameof(IsEnabled):
				case nameof(IsSelected):
				case nameof(IsPreviewed):
                    OnPropertyChanged(e.PropertyName);
                    break;
				default:
					break;
			}
		}

		public bool IsAdjustmentActive => _rightAdjustmentVM.IsAdjustmentActive || _leftAdjustmentVM.IsAdjustmentActive;

        public bool IsEnabled
		{
			get { return _rightAdjustmentVM.IsEnabled || _leftAdjustmentVM.IsEnabled; }
		}

		public bool? IsSelected
		{
			get
			{
				// Example: right true and left true give true; right false and left null give
				// null; both null give null as well.
				return _rightAdjustmentVM.IsSelected == _leftAdjustmentVM.IsSelected ?
					_rightAdjustmentVM.IsSelected : null;
			}
			set
			{
				// Null is passed on as well; the getter reflects the new value only after the side
				// view models report their own changes.
				_mediator.SetIsSelected(FittingSide.Binaural, value);
			}
		}

		private ICommand _setIsSelectedCommand;
		public ICommand SetIsSelectedCommand
		{
			get
			{
				// Created on first access and then reused, so every binding gets the same command
				// instance.
				if (_setIsSelectedCommand == null)
				{
					_setIsSelectedCommand = new DelegateCommand<bool?>(parameter =>
					{
						IsSelected = parameter;
					});
				}
				return _setIsSelectedCommand;
			}
		}

		public bool IsPreviewed
		{
			// Preview state comes from the mediator, not from the sides, although side IsPreviewed
			// changes still raise a notification here.
			get { return _mediator.IsPreviewed(FittingSide.Binaural); }
			set { _mediator.SetIsPreviewed(FittingSide.Binaural, value); }
		}

		public string Name
		{
			get { return _rightAdjustmentVM.Name; }
		}

		public string ToolTip
		{
			get
			{
				// A null or empty BinauralToolTip falls back to the right side's tooltip, or to
				// the left side's when there is no right view model.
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


		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// The local copy makes the null check and the call use the same delegate even if
			// subscribers change in between.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        public void Dispose()
        {
            // Removes the handlers added in the constructor; after this, side changes no longer
            // raise PropertyChanged on this object.
            _rightAdjustmentVM.PropertyChanged -= AdjustmentViewModel_PropertyChanged;
            _leftAdjustmentVM.PropertyChanged -= AdjustmentViewModel_PropertyChanged;
        }
	}
}
