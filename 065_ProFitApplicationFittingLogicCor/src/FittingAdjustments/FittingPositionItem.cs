/*
 * Describes one adjustment position. It holds the position's label string key, tooltip key,
 * enabled flag and a flag for whether the strings are already translated. The label key and the
 * enabled flag raise Changed only when their value actually differs, and the position map forwards
 * that event for the whole map. The tooltip key and the translated flag are fixed at construction.
 */
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class FittingPositionItem : IFittingPositionItem, IToolTipOverride, IStringKeyOverride
    {
        /// <inheritdoc/>
        public IReadOnlyList<object> ParameterValues => null;

        /// <summary>
        /// This is kept as a field so the setter can compare the value and raise Changed.
        /// </summary>
        private string _labelStringKey;
        /// <inheritdoc/>
        public event EventHandler? Changed;

        /// <inheritdoc/>
        public string LabelStringKey
        {
            get => _labelStringKey;
            set
            {
                // Assigning an equal key returns early, so no redundant Changed event is raised.
                if (_labelStringKey == value)
                    return;

                _labelStringKey = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary> Read only access to TOOLTIP string key </summary>
        public string ToolTipStringKey { get; }

        /// <summary>
        /// Items start enabled; only an explicit change to false removes them from the enabled
        /// positions.
        /// </summary>
        private bool _enabled = true;
        /// <inheritdoc/>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public bool PositionStringAlreadyProvided { get; }

        /// <inheritdoc/>
        public IPositionItem Clone()
        {
            throw new InvalidOperationException();
        }

        /// <summary> ctor</summary>
        public FittingPositionItem(string labelStringKey, string? toolTipStringKey, bool translationsAlreadyProvided = false)
        {
            _labelStringKey = labelStringKey;
            // The tooltip key may be null, for example when an integer adjustment has no tooltips.
            ToolTipStringKey = toolTipStringKey;
            PositionStringAlreadyProvided = translationsAlreadyProvided;
        }
    }
}
