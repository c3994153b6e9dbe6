/*
 * Wraps a name string and compares two symbols by exact, case-sensitive equality of their names.
 */
using System;

namespace Gallavia.Common
{
    internal class Symbol : ISymbol
    {
        private string _name;

        public Symbol(string name)
        {
            this._name = name;
        }

        public string name
        {
            get { return _name; }
        }

        /// <summary>
        /// Throws if either name is null.
        /// </summary>
        public bool isEqual(ISymbol symbol)
        {
            return name.Equals(symbol.name);
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
