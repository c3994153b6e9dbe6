/*
 * Describes one position as a list of parameter values with a mutable label key and enabled flag.
 * Changing either mutable property raises Changed; assigning an equal value raises nothing.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
	public class PositionItem: IPositionItem
	{
		private string _labelStringKey;
		private bool _enabled;

		public event EventHandler Changed;

		public PositionItem(IEnumerable<object> parameterValues, string labelStringKey = null, bool enabled = true )
		{
			parameterValues.ThrowIfNull(nameof(parameterValues));
			// The parameter values are exposed read-only; only the label and enabled state can
			// change later.
			ParameterValues = parameterValues.AsReadOnlyList();
			LabelStringKey = labelStringKey;
			Enabled = enabled;
		}

		public IReadOnlyList<object> ParameterValues { get; }

		public string LabelStringKey
		{
			get => _labelStringKey;
			set
			{
				if (_labelStringKey == value)
				{
					return;
				}

				_labelStringKey = value;
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool Enabled
		{
			get => _enabled; 
			set 
			{
				if (_enabled == value)
				{
					return;
				}

				_enabled = value;
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		public IPositionItem Clone()
		{
			// The clone gets its own Changed event, so handlers attached to the original are not
			// carried over.
			return new PositionItem(ParameterValues, LabelStringKey, Enabled);
		}
	}
}
