/*
 * Pairs a name with a list of values.
 */
#region

using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class NamedValueCollection<T>
    {
        public NamedValueCollection()
        {
            Name = string.Empty;
            Values = new List<T>();
        }

        /// <summary>
        /// Keeps the passed list itself, so later changes to that list show through Values.
        /// </summary>
        public NamedValueCollection(string name, IList<T> values)
        {
            Name = name;
            Values = values;
        }

        /// <summary>
        /// A List or array argument binds to the IList overload, since IList&lt;T&gt; is the more
        /// specific type; only other sequences reach this one, which converts them with AsList.
        /// </summary>
        public NamedValueCollection(string name, IEnumerable<T> values)
        {
            Name = name;
            Values = values.AsList();
        }

        public string Name { get; set; }
        public IList<T> Values { get; private set; }
    }
}
