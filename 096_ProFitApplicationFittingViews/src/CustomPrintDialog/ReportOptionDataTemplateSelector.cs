/*
 * Chooses one of four DataTemplates, looked up by resource key, for a ReportOption. Any
 * constructed ListReportOption<T> gets a combobox template and every other ReportOption gets a
 * checkbox template, each with a variant that adds a separator.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
	public class ReportOptionDataTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			if (element != null && item != null && item is ReportOption)
			{
				Type type = item.GetType();

				// Comparing generic type definitions matches ListReportOption<T> for any T. A
				// class derived from it is not itself that generic type, so it falls through to
				// the checkbox templates.
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ListReportOption<>))
				{
					if ((item as ReportOption).ShouldBeFollowedByASeparator)
						return element.FindResource("comboboxReportOptionPlusSeparatorTemplate") as DataTemplate;

					return element.FindResource("comboboxReportOptionTemplate") as DataTemplate;
				}
				else
				{
					if ((item as ReportOption).ShouldBeFollowedByASeparator)
						return element.FindResource("checkboxReportOptionPlusSeparatorTemplate") as DataTemplate;

					return element.FindResource("checkboxReportOptionTemplate") as DataTemplate;
				}
			}

			// Returning null lets WPF fall back to its default template lookup for
			// non-ReportOption items or non-element containers.
			return null;
		}
	}
}
