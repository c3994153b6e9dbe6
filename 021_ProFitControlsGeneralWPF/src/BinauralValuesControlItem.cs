/*
 * Holds one cell of a binaural values row: a value, template name and tooltip for each side. Each
 * side's template name falls back to the shared TemplateName. Each side's "exists" flag falls back
 * to a null check on its value unless an override has been assigned. Only the exists setters raise
 * change notifications; the other properties are plain auto-properties.
 */
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System.Globalization;
using System.Windows;

namespace ProFit.Controls.General.WPF
{
    public class BinauralValuesControlItem : PropertyChangedViewModel
    {
        #region Private Fields

        /// <summary>
        /// Null means no override, so the getter derives the flag from the value. Once a flag is
        /// set, it wins even if the value changes later.
        /// </summary>
        private bool? _rightValueExistsOverride;
        private bool? _leftValueExistsOverride;

        private string _rightTemplateName;
        private string _leftTemplateName;

        #endregion

        #region Constructor

        public BinauralValuesControlItem()
        {
            // UnsetValue marks that no template data context was supplied, which is different from
            // an explicit null.
            TemplateDataContext = DependencyProperty.UnsetValue;
            IsSideIndicator = false;
        }

        #endregion

        #region Public Properties

        public object RightValue { get; set; }

        public object LeftValue { get; set; }

        public string ColumnName { get; set; }

        public string TemplateName { get; set; }

        public object TemplateDataContext { get; set; }

        public bool IsSideIndicator { get; set; }

        public string RightTemplateName
        {
            // Assigning null restores the fallback to TemplateName.
            get => _rightTemplateName ?? TemplateName;
            set => _rightTemplateName = value;
        }

        public string LeftTemplateName
        {
            get => _leftTemplateName ?? TemplateName;
            set => _leftTemplateName = value;
        }

        /// <summary>
        /// Each read builds a new converter and compares RightValue with LeftValue using object
        /// equality. No change notification is raised when either value changes.
        /// </summary>
        public object AreValuesEqual => new EqualityToBoolConverter { UseObjectEquals = true }.Convert(new[] { RightValue, LeftValue }, typeof(bool), null, CultureInfo.CurrentCulture);

        #endregion

        #region Public Properties (Inheritable)

        public bool RightValueExists
        {
            // ?? binds more loosely than !=, so this reads as override ?? (RightValue != null).
            get => _rightValueExistsOverride ?? RightValue != null;
            set => SetProperty(ref _rightValueExistsOverride, value);
        }

        public bool LeftValueExists
        {
            get => _leftValueExistsOverride ?? LeftValue != null;
            set => SetProperty(ref _leftValueExistsOverride, value);
        }

        #endregion

        #region Public Properties (ToolTip related)

        public string RightToolTip { get; set; }

        public string LeftToolTip { get; set; }

        public bool RightToolTipEnabled { get; set; }

        public bool LeftToolTipEnabled { get; set; }

        #endregion
    }
}
