/*
 * Chooses the grid cell template for a parameter row from the generic argument of its
 * ParameterViewModel<T> type. It checks acoustic pair, bool, byte, DateTimeOffset, double, string
 * and int in turn. Any other item falls back to the base selector, including null, a non-generic
 * view model or an unlisted type argument.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;

namespace ProFit.Application.TechnicalToolbox.Parameters.TemplateSelectors
{
	public class ValueCellTemplateSelector : DataTemplateSelector
	{
		public DataTemplate AcousticValuePairTemplate { get; set; }
		public DataTemplate BoolTemplate { get; set; }
		public DataTemplate ByteTemplate { get; set; }
		public DataTemplate DateTimeOffsetTemplate { get; set; }
		public DataTemplate DoubleTemplate { get; set; }
		public DataTemplate StringTemplate { get; set; }
		public DataTemplate IntTemplate { get; set; }

		public override DataTemplate SelectTemplate( object item, DependencyObject container )
		{
			if (item != null)
			{
				var parameterType = item.GetType();
				if (parameterType.IsGenericType && parameterType.GetGenericTypeDefinition() == typeof( ParameterViewModel<> ))
				{
					// Both the concrete and the interface pair are checked because the two
					// creation paths differ. The factory builds multi-tone level rows with the
					// interface as type argument, while the reflective path uses the runtime type
					// of the value.
					if (parameterType.GetGenericArguments().Single() == typeof( ReadOnlyAcousticValuePair<double> ) || parameterType.GetGenericArguments().Single() == typeof( IReadOnlyAcousticValuePair<double> ))
					{
						return AcousticValuePairTemplate;
					}
					if (parameterType.GetGenericArguments().Single() == typeof( bool ))
					{
						return BoolTemplate;
					}
					if (parameterType.GetGenericArguments().Single() == typeof( byte ))
					{
						return ByteTemplate;
					}
					if (parameterType.GetGenericArguments().Single() == typeof( DateTimeOffset ))
					{
						return DateTimeOffsetTemplate;
					}
					if (parameterType.GetGenericArguments().Single() == typeof( double ))
					{
						return DoubleTemplate;
					}
					if (parameterType.GetGenericArguments().Single() == typeof( string ))
					{
						return StringTemplate;
					}
					if (parameterType.GetGenericArguments().Single() == typeof( int ))
					{
						return IntTemplate;
					}
				}
			}

			// The WPF base implementation returns null, leaving the container without a selected
			// template.
			return base.SelectTemplate(item, container);
		}
	}
}
