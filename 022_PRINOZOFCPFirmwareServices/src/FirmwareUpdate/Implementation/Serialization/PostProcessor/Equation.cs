/*
 * Evaluates a simple arithmetic expression whose operands are numeric literals or {id}
 * placeholders looked up in a dictionary of input values. Operators are applied strictly left to
 * right, with no precedence and no parentheses, so 2+3*4 yields 20. The result is computed on the
 * first Evaluate call and cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class Equation
    {
        private readonly string _contents;
        private readonly IDictionary<int, double> _parameterInputValues;

        private double? _result;

        public Equation(string contents, IDictionary<int, double> parameterInputValues)
        {
            _contents = contents;
            _parameterInputValues = parameterInputValues;
        }

        public double Evaluate()
        {
            if (string.IsNullOrWhiteSpace(_contents)) return double.NaN;

            // After the first call the cached value is returned, so later changes to the input
            // dictionary are not seen.
            if (_result == null) _result = CalculateValue(_contents, _parameterInputValues);

            return _result.Value;
        }

        private static double CalculateValue(string equation,
                                             IDictionary<int, double> inputValues)
        {
            var delimiters = new[] {'+', '-', '*', '/'};
            // Splitting on the operators leaves only the operands, in order. Each operator is
            // found again below by scanning the original string.
            var calcElements = equation.Split(delimiters);
            var previousLocation = 0;
            double calcValue = double.NaN;
            foreach (var calcElement in calcElements)
            {
                double val;
                // A placeholder such as {12} yields id 12 from the text between the braces. An id
                // missing from the dictionary leaves val at 0, because TryGetValue sets its out
                // value to the default on a miss.
                if (calcElement.Contains("{"))
                {
                    var location1 = calcElement.IndexOf('{');
                    var location2 = calcElement.IndexOf('}');
                    var id = Convert.ToInt32(calcElement.Substring(location1 + 1, location2 - location1 - 1),
                                                     CultureInfo.InvariantCulture);
                    inputValues.TryGetValue(id, out val);
                }
                else
                {
                    val = Convert.ToDouble(calcElement, CultureInfo.InvariantCulture);
                }

                // The running value starts as NaN, so the first operand becomes the starting
                // value.
                if (double.IsNaN(calcValue))
                {
                    calcValue = val;
                }
                else
                {
                    // previousLocation marks where the search for the next operator starts. For
                    // {1}*2+3 with input 1 = 4, the first search finds '*', giving 8 and moving to
                    // 4; the next finds '+', giving 11.
                    var calcLocation = equation.Substring(previousLocation).IndexOfAny(delimiters);
                    switch (equation.Substring(previousLocation)[calcLocation])
                    {
                        case '+':
                            calcValue += val;
                            break;
                        case '-':
                            calcValue -= val;
                            break;
                        case '*':
                            calcValue *= val;
                            break;
                        case '/':
                            // Dividing by zero or by NaN ends the whole evaluation with NaN.
                            if (double.IsNaN(val) || val.CompareTo(0) == 0) return double.NaN;
                            calcValue /= val;
                            break;
                    }
                    previousLocation += calcLocation + 1;
                }
            }

            return calcValue;
        }
    }
}
