/*
 * Wraps a boolean adjustment for binding and keeps an enabled flag and a selected flag in step
 * with it. It listens to the adjustment's position, enabled state, position-map items and an
 * optional preset environment adjustment, and each relevant event runs RefreshProperties. A
 * selection made from the UI goes through a shared mediator, which can override the value, while
 * preview state is mirrored with the mediator for this instance's side. Dispose detaches every
 * handler the constructor and the Mediator setter attached.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// Provides a ViewModel wrapper around the BoolAdjustment class.
	/// </summary>
	public class BooleanAdjustmentViewModel : PropertyChangedViewModel, IBooleanAdjustmentViewModel
	{
		private readonly IAdjustment<bool> _boolAdj;
		private readonly GetToolTip<bool> _getToolTip;
		private readonly IAdjustment<EnvironmentName> _presetEnvironmentAdjustment;
		private bool _disposed;
		private bool _isEnabled = true;
		/// <summary>
		/// Shared with the view models of the other sides; it arbitrates selection and preview
		/// across sides.
		/// </summary>
		private BooleanAdjustmentMediator _mediator;
		private bool _isSelected;
		private ICommand _setIsSelectedCommand;
		private bool _isPreviewed;

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanAdjustmentViewModel"/> class.
		/// </summary>
		public BooleanAdjustmentViewModel(BooleanAdjustmentMediator mediator, FittingSide side, IAdjustment<bool> boolAdj, string name, GetToolTip<bool> getToolTip, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
		{
			_boolAdj = boolAdj;
			Name = name;
			_getToolTip = getToolTip;
			Mediator = mediator;
			_presetEnvironmentAdjustment = presetEnvironmentAdjustment;

			// These subscriptions must be mirrored in Dispose, or the adjustments keep this
			// instance alive and keep calling it.
			_boolAdj.PositionChanged += OnPositionChanged;
			_boolAdj.EnabledChanged += OnEnabledChanged;
			_boolAdj.PositionMap.AnyPositionItemChanged += OnAnyPositionItemChanged;
			if (_presetEnvironmentAdjustment != null)
			{
				_presetEnvironmentAdjustment.PositionChanged += PresetEnvironmentAdjustment_PositionChanged;
			}

			// _isPreviewed already starts false, so this call changes nothing and does not reach
			// the mediator while Side is still unset.
			IsPreviewed = false;
			Side = side;
			// Initial sync runs after Side is set, so state pulled from the model is tied to the
			// right side.
			RefreshProperties();
		}

		private void OnAnyPositionItemChanged(object sender, EventArgs e)
		{
			RefreshProperties();
		}

		private void OnEnabledChanged(object sender, EventArgs e)
		{
			RefreshProperties();
		}

		private void OnPositionChanged(object sender, EventArgs e)
		{
			RefreshProperties();
		}

		private void PresetEnvironmentAdjustment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
		{
			// Only a move into or out of Disabled can change IsParentMemoryDisabled, so other
			// environment changes skip the refresh.
			if (e.NewPosition == EnvironmentName.Disabled ||
				e.OldPosition == EnvironmentName.Disabled)
			{
				RefreshProperties();
			}
		}

		protected virtual bool IsParentMemoryDisabled()
		{
			// With no preset environment adjustment, null compares unequal to Disabled, so the
			// parent memory counts as not disabled.
			return _presetEnvironmentAdjustment?.Position == EnvironmentName.Disabled;
		}

		private void RefreshProperties()
		{
			// Enabled only if the adjustment is enabled, its true position item is enabled and the
			// parent memory is not disabled.
			IsEnabled = _boolAdj.Enabled && _boolAdj.PositionMap[true].Enabled && !IsParentMemoryDisabled();
			// Mirrors the model without a mediator, so a value read from the model is never pushed
			// back as a new user selection.
			SetSelectedWithoutMediator(_boolAdj.Position);
		}

		/// <summary>
		/// Gets or sets the fitting side for this ViewModel instance.
		/// </summary>
		public FittingSide Side { get; set; }

		public BooleanAdjustmentMediator Mediator
		{
			get { return _mediator; }
			set
			{
				// Detaches from the previous mediator so only the current one can drive preview
				// state.
				if (_mediator != null)
				{
					_mediator.PreviewedSideChanged -= BooleanAdjustmentMediator_PreviewedSideChanged;
				}

				_mediator = value;

				_mediator.PreviewedSideChanged += BooleanAdjustmentMediator_PreviewedSideChanged;
			}
		}

		private void BooleanAdjustmentMediator_PreviewedSideChanged(object sender, EventArgs e)
		{
			
			if (Mediator != null)
			{
				bool isPreviewed = Mediator.IsPreviewed(Side);
				// updateMediator is false so a change that came from the mediator is not echoed
				// back to it.
				SetIsPreviewed(isPreviewed, updateMediator: false);
			}
			// ToolTip is re-raised only when the mediator reports no preview for FittingSide.None.
			if (!Mediator.IsPreviewed(FittingSide.None)) 
				OnPropertyChanged("ToolTip");
		}

		public bool IsAdjustmentActive
		{
			get { return true; }
		}
		
		public bool IsEnabled
		{
			get { return _isEnabled; }
			internal set { SetProperty(ref _isEnabled, value, nameof(IsEnabled)); }
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// An unchanged value returns early, with no cursor change and no call to the
				// mediator.
				if (_isSelected != value)
				{
					try
					{
						ApplicationCursorManager.SetCursor(CursorType.Default_Adjust);
						SetSelectedWithMediator(value, Mediator);
					}
					finally
					{
						// Runs in finally so the cursor is restored even if the mediator call
						// throws.
						ApplicationCursorManager.RestoreFromCursor(CursorType.Default_Adjust);
					}
				}
			}
		}

		public ICommand SetIsSelectedCommand
		{
			get 
			{
				if (_setIsSelectedCommand == null)
				{
					// Created once on first access; the command's bool parameter is assigned to
					// IsSelected, so it follows the same mediator path.
					_setIsSelectedCommand = new Zenrovio.Shared.Framework.MVVM.DelegateCommand<bool>(delegate(bool parameter) { IsSelected = parameter; }); 
				}

				return _setIsSelectedCommand; 
			}
		}

		private void SetSelectedWithoutMediator(bool isSelected)
		{
			SetSelectedWithMediator(isSelected, null);
		}

		private void SetSelectedWithMediator(bool value, BooleanAdjustmentMediator mediator)
		{
			// notify is taken from the requested value; if the mediator later reverts it,
			// notifications are still raised.
			bool notify = _isSelected != value;
			_isSelected = value;

			if (notify)
			{
				if (mediator != null)
				{
					mediator.SetIsSelected(Side, _isSelected);
					// The mediator has the final word: the stored value is re-read after
					// SetIsSelected, so it may differ from the requested value.
					_isSelected = mediator.IsSelected(Side);
				}

				OnPropertyChanged("IsSelected");
				OnPropertyChanged("SelectedPositionString");
			}
		}

		public bool IsPreviewed
		{
			get { return _isPreviewed; }
			set { SetIsPreviewed(value, updateMediator: true); }
		}

		private void SetIsPreviewed(bool value, bool updateMediator)
		{
			if (_isPreviewed != value)
			{
				_isPreviewed = value;

				// Only changes that come from this instance are pushed to the mediator, which
				// avoids a loop with PreviewedSideChanged.
				if (updateMediator && Mediator != null)
				{
					Mediator.SetIsPreviewed(Side, IsPreviewed);
				}

				OnPropertyChanged("IsPreviewed");
			}
		}

		public string Name { get; set; }

		public string SelectedPositionString => _boolAdj.GetCatLabelForCurrentPosition();

		/// <summary>
		/// Computed on each read from the delegate, the current adjustment and Side, so raising
		/// ToolTip makes the view fetch a new text.
		/// </summary>
		public string ToolTip => _getToolTip.Invoke(_boolAdj, Side);

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// A second call returns at once, so handlers are never detached twice.
			if (_disposed)
			{
				return;
			}

			_disposed = true;

			if (_boolAdj != null)
			{
				_boolAdj.PositionChanged -= OnPositionChanged;
				_boolAdj.EnabledChanged -= OnEnabledChanged;
				_boolAdj.PositionMap.AnyPositionItemChanged -= OnAnyPositionItemChanged;
			}

			if (_presetEnvironmentAdjustment != null)
			{
				_presetEnvironmentAdjustment.PositionChanged -= PresetEnvironmentAdjustment_PositionChanged;
			}

			if (_mediator != null)
			{
				_mediator.PreviewedSideChanged -= BooleanAdjustmentMediator_PreviewedSideChanged;
			}
		}
	}
}
