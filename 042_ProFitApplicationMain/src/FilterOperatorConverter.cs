/*
 * Maps each FilterOperator to the characters that write it in a filter string. The filter parser
 * splits on these characters, so two-character operators return both. Any unlisted value maps to
 * one space.
 */
namespace ProFit.Application.Main;

public static class FilterOperatorConverter
{
    public static char[] Convert(FilterOperator filterOperator)
    {
        switch (filterOperator)
        {
            case FilterOperator.EqualTo: return new[] { '=' };

            case FilterOperator.GreaterThan: return new[] { '>' };

            case FilterOperator.GreaterThanOrEqualTo: return new[] { '>', '=' };

            case FilterOperator.LessThan: return new[] { '<' };

            case FilterOperator.LessThanOrEqualTo: return new[] { '<', '=' };

            case FilterOperator.Contains: return new[] { '%' };

            default: return new[] { ' ' };
        }
    }
}
