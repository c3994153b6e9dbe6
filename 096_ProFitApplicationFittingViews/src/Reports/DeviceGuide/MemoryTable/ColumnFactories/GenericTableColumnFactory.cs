/*
 * Base for device guide table columns. Create asks the subclass for a list of rows for each side's
 * hearing aid and then chooses the layout. If only one side is supported, or both sides produce
 * equal rows in the same order, a single subcolumn without a side is produced. Otherwise separate
 * Left and Right subcolumns are produced. Subclasses provide the header through ColumnName and the
 * rows through GetTemplatesAndValuesForInstrument.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public abstract class GenericTableColumnFactory
    {
        protected abstract string ColumnName { get; }

        public DeviceGuideGenericTableColumn Create(IReadOnlyPair<IFittingInstrument> instruments)
        {
            var subcolumns = GetSubColumns(instruments);
            var result = new DeviceGuideGenericTableColumn
            {
                ColumnName = ColumnName,
                SubColumns = subcolumns
            };

            return result;
        }

        private List<DeviceGuideGenericTableSubColumn> GetSubColumns(IReadOnlyPair<IFittingInstrument> instruments)
        {
            // Convert maps each side of the pair. A side whose fitting instrument has no virtual
            // hearing aid gets null rows instead of calling the subclass.
            var valuesForEachInstrument = instruments.Convert(fi =>
            {
                if (fi.VirtualHearingAid != null)
                {
                    return GetTemplatesAndValuesForInstrument(fi.VirtualHearingAid);
                }

                return null;
            });

            var result = new List<DeviceGuideGenericTableSubColumn>();

            // A merged column has no Side set, so the view treats it as covering both ears.
            if (TryGetSingleColumn(valuesForEachInstrument, out var singleColumn))
            {
                result.Add(new DeviceGuideGenericTableSubColumn() { Values = singleColumn });
            }
            else
            {
                // Reached when the sides differ; both lists are kept as they are, including a null
                // list for a side without a virtual hearing aid.
                result.Add(new DeviceGuideGenericTableSubColumn() { Side = FittingSide.Left, Values = valuesForEachInstrument.Left });
                result.Add(new DeviceGuideGenericTableSubColumn() { Side = FittingSide.Right, Values = valuesForEachInstrument.Right });
            }

            return result;
        }

        private static bool TryGetSingleColumn(IPair<IEnumerable<TemplateNameAndValue>> columns, out IEnumerable<TemplateNameAndValue> singleColumn)
        {
            singleColumn = null;
            // For a one-sided fitting, that side's rows are used directly and no comparison is
            // made.
            if (columns.SupportedSide.IsSingleSide())
            {
                singleColumn = columns[columns.SupportedSide.ToSide()];
                return true;
            }

            var rightList = columns.Right.AsList();
            var leftList = columns.Left.AsList();
            // Lists of different lengths can never merge; for example, 4 left rows against 5 right
            // rows give two subcolumns.
            if (rightList.Count != leftList.Count)
            {
                return false;
            }

            // Rows are compared pairwise by position using the default equality for
            // TemplateNameAndValue, so what counts as equal depends on how that type defines
            // equality.
            var comparer = EqualityComparer<TemplateNameAndValue>.Default;
            for (var i = 0; i < rightList.Count; i++)
            {
                var rightItem = rightList[i];
                var leftItem = leftList[i];
                if (!comparer.Equals(rightItem, leftItem))
                {
                    return false;
                }
            }

            // The lists are equal at this point, so the right list stands for both sides.
            singleColumn = rightList;
            return true;
        }

        protected abstract IEnumerable<TemplateNameAndValue> GetTemplatesAndValuesForInstrument(IVirtualHearingAid instrument);
    }
}
