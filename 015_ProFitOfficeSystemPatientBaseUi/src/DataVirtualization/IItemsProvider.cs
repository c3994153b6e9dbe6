/*
 * Lets a caller learn the total item count, then fetch items a range at a time.
 */
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization
{
	public interface IItemsProvider<T>
	{
		int FetchCount();

		IList<T> FetchRange(int startIndex, int count);
	}
}
