	/*
	 * One filter condition: property name and descriptor, comparison value and operator, all
	 * internal to this assembly.
	 */
	using System.ComponentModel;

namespace ProFit.Application.Main
{
    public struct SingleFilterInfo
    {
        internal string PropName;
        internal PropertyDescriptor PropDesc;
        internal object CompareValue;
        internal FilterOperator OperatorValue;
    }
}
