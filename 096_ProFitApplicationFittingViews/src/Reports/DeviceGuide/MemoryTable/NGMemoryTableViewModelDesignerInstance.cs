/*
 * Supplies a fixed memory table for design-time display instead of one built from real
 * instruments. It passes a null instrument pair and an empty factory list to
 * GenericTableViewModel, then overrides Columns to return three hard-coded columns with one
 * sub-column each. The base class's AnyColumnHasSideSpecified and AreThereMoreThanFiveColumns read
 * Columns virtually, so they see this fixed data.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable
{
    public sealed class NGMemoryTableViewModelDesignerInstance : GenericTableViewModel
    {
        #region Constructor
        /// <summary>
        /// The null pair is never read here. With an empty factory list, RefreshColumns would
        /// select nothing and call no Create, and the overridden Columns getter never calls
        /// RefreshColumns.
        /// </summary>
        public NGMemoryTableViewModelDesignerInstance() :
            base(null, Enumerable.Empty<ProgramTableColumnFactory>())
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// Each get builds a new list and raises no change notification. No sub-column sets Side,
        /// so AnyColumnHasSideSpecified is false. The three columns hold one sub-column each, 1 + 1
        /// + 1 = 3, which is not more than 5, so AreThereMoreThanFiveColumns is false.
        /// </summary>
        public override IEnumerable<DeviceGuideGenericTableColumn> Columns
        {
            get
            {
                return new List<DeviceGuideGenericTableColumn>
                {
                    new DeviceGuideGenericTableColumn
                    {
                        // Column names here are literal strings and are not passed through the
                        // translator.
                        ColumnName = "Memory",
                        SubColumns = new List<DeviceGuideGenericTableSubColumn>
                        {
                            new DeviceGuideGenericTableSubColumn
                            {
                                // RowIndex is left at its default of 0 for every value in this
                                // data.
                                Values = new List<TemplateNameAndValue>
                                {
                                    new TemplateNameAndValue { Value = "1" },
                                    new TemplateNameAndValue { Value = "2" },
                                    new TemplateNameAndValue { Value = "3", TemplateNameOverride = DeviceGuideProgramColumnFactory.StreamingTemplateName },
                                },
                            },
                        },
                    },

                    new DeviceGuideGenericTableColumn
                    {
                        ColumnName = "Environment",
                        SubColumns = new List<DeviceGuideGenericTableSubColumn>
                        {
                            new DeviceGuideGenericTableSubColumn
                            {
                                Values = new List<TemplateNameAndValue>
                                {
                                    new TemplateNameAndValue { Value = "Auditorium" },
                                    new TemplateNameAndValue { Value = "The Moon" },
                                    new TemplateNameAndValue { Value = "Home" },
                                },
                            },
                        },
                    },

                    new DeviceGuideGenericTableColumn
                    {
                        ColumnName = "Stream?",
                        SubColumns = new List<DeviceGuideGenericTableSubColumn>
                        {
                            new DeviceGuideGenericTableSubColumn
                            {
                                Values = new List<TemplateNameAndValue>
                                {
                                    new TemplateNameAndValue { Value = "No" },
                                    new TemplateNameAndValue { Value = "Yes" },
                                    new TemplateNameAndValue { Value = "Yes" },
                                },
                            },
                        },
                    },
                };
            }
        }
        #endregion
    }
}
