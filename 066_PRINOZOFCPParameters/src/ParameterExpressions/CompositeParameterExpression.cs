/*
 * Groups child expressions so that they evaluate as one selection. The evaluator visits the
 * children in insertion order and appends their keys to one shared list, so keys from overlapping
 * children appear more than once.
 */
using System.Collections;
using System.Collections.Generic;

namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    public class CompositeParameterExpression : ParameterExpression, IEnumerable<ParameterExpression>
    {
        private readonly List<ParameterExpression> _children;

        public CompositeParameterExpression(IEnumerable<ParameterExpression> children)
        {
            _children = new List<ParameterExpression>();
            // A null sequence gives an empty composite, which evaluates to no keys.
            if (children != null)
            {
                _children.AddRange(children);
            }
        }

        public void Add(ParameterExpression parameterExpression)
        {
            _children.Add(parameterExpression);
        }

        internal override void Accept<TContext>(IParameterExpressionVisitor<TContext> visitor, TContext context)
        {
            visitor.Visit(this, context);
        }

        /// <summary>
        /// Enumeration follows insertion order, which fixes the order of the evaluator's output.
        /// </summary>
        public IEnumerator<ParameterExpression> GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
