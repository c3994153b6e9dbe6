/*
 * Exposes recorded import errors as lists keyed by Type, together with their count.
 */
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IImportErrors
    {
        void AddError<T>(T item) where T: class;

        Dictionary<Type, List<object>> ErrorList { get; }

        int ErrorCount { get; }
    }
}
