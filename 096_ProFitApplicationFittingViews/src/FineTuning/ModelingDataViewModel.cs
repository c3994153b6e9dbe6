using System.Windows.Media;
using ProFit.Application.FittingViews.AdjustmentBinding;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FineTuning;

/// <summary>
/// One entry in a modeling data list; selecting it hands itself to the shared selection rule, which
/// can deselect siblings.
/// </summary>
public class ModelingDataViewModel : PropertyChangedViewModel
{
	private readonly ModelingDataViewModelSelectionRule _selectionRule;

	private bool _isSelected;

	public bool IsFirst { get; private set; }

	public bool IsLast { get; private set; }

	public Brush Stroke { get; private set; }

	public bool IsLineShown { get; private set; }

	public bool IsDashed { get; private set; }

	public GetUpDownAdjustmentByIndex AdjustmentGetter { get; private set; }

	public string Text { get; private set; }

	public string ToolTip { get; private set; }

	/// <summary>
	/// The rule runs only when the value becomes true, and after the backing field is set, so the
	/// rule sees this item as selected.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			SetProperty(ref _isSelected, value, "IsSelected");
			if (_isSelected)
			{
				_selectionRule(this);
			}
		}
	}

	/// <summary>
	/// Text-only entries have no adjustment getter and a transparent, hidden line.
	/// </summary>
	public ModelingDataViewModel(string text, string toolTip, bool isSelected, ModelingDataViewModelSelectionRule selectionRule, bool isFirst, bool isLast)
		: this(null, text, toolTip, isSelected, Colors.Transparent, isLineShown: false, isDashed: false, selectionRule, isFirst, isLast)
	{
	}

	/// <summary>
	/// The fine-tuning panel's entries name no first or last place; drawStroke asks for the stroke the line already
	/// draws, so nothing here reads it.
	/// </summary>
	public ModelingDataViewModel(GetUpDownAdjustmentByIndex adjustmentGetter, string text, string toolTip, bool isSelected, Color color, bool isLineShown, bool isDashed, ModelingDataViewModelSelectionRule selectionRule, bool isFirst = false, bool isLast = false, bool drawStroke = false)
		: this(adjustmentGetter, text, toolTip, isSelected, new SolidColorBrush(color), isLineShown, isDashed, selectionRule, isFirst, isLast)
	{
	}

	/// <summary>
	/// The fine-tuning panel's striped entry: its dots are the stroke and it is shown as a line when visible. Nothing in
	/// the program reads the MPO or tooltip-dot hints.
	/// </summary>
	public ModelingDataViewModel(GetUpDownAdjustmentByIndex adjustmentGetter, string text, string toolTip, bool visible, Brush dotFill, bool isSelected, bool isMpoType, ModelingDataViewModelSelectionRule selectionRule, bool toolTipShowDots)
		: this(adjustmentGetter, text, toolTip, isSelected, dotFill, visible, isDashed: false, selectionRule, isFirst: false, isLast: false)
	{
	}

	public ModelingDataViewModel(GetUpDownAdjustmentByIndex adjustmentGetter, string text, string toolTip, bool isSelected, Brush stroke, bool isLineShown, bool isDashed, ModelingDataViewModelSelectionRule selectionRule, bool isFirst, bool isLast)
	{

		AdjustmentGetter = adjustmentGetter;
		Text = text;
		ToolTip = toolTip;
		// The backing field is set directly so construction neither raises change notifications
		// nor invokes the selection rule.
		_isSelected = isSelected;
		Stroke = stroke;
		IsLineShown = isLineShown;
		IsDashed = isDashed;
		_selectionRule = selectionRule;
		IsFirst = isFirst;
		IsLast = isLast;
	}
}
