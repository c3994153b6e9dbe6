/*
 * Collects failed import items grouped by the compile-time type argument of AddError, so callers
 * passing IPbClient and IPbActionData get two separate keys. The dictionary is created on the
 * first non-null error; until then ErrorList is null and ErrorCount is 0. For example, two failed
 * clients and one failed action give an ErrorCount of 3.
 */
using System.Linq;

namespace ProFit.OfficeSystem.PatientBase.Data.Import;

public class ImportErrors : IImportErrors
{
    System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.List<object>> _errorList;

    public void AddError<T>(T item) where T : class
    {
        if (item == null)
            return;

        System.Collections.Generic.List<object> list;

        if (_errorList == null)
            _errorList = new System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.List<object>>();

        if (_errorList.ContainsKey(typeof(T)))
            list = _errorList[typeof(T)];
        else
        {
            list = new System.Collections.Generic.List<object>();
            _errorList.Add(typeof(T), list);
        }
        list.Add(item);
    }

    public System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.List<object>> ErrorList => _errorList;

    public int ErrorCount => _errorList?.Values.Sum(list => list.Count) ?? 0;
}
