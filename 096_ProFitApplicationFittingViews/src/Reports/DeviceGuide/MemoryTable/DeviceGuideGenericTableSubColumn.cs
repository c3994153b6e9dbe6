/*
 * Describes one sub-column of a Device Guide table: an optional fitting side plus the cell values
 * shown under it. SideString turns the side into translated text through DeviceGuideTranslator,
 * and Values holds the cells as TemplateNameAndValue entries.
 */
using ProFitStringEnums;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable
{
    public class DeviceGuideGenericTableSubColumn
    {
        #region Fields
        /// <summary>
        /// Backing store for Values. No default is set, so it stays null until assigned, unlike the
        /// column's SubColumns list, which its constructor creates.
        /// </summary>
        private IEnumerable<TemplateNameAndValue> _values;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets an enum of the side.
        /// </summary>
        public FittingSide? Side { get; set; }

        /// <summary>
        /// Gets a string of the side.
        /// </summary>
        public string SideString
        {
            get
            {
                // A null side, or any side other than Left or Right, gives an empty string, so the
                // sub-column shows no side label.
                return
                    this.Side == null ? string.Empty
                        : this.Side == FittingSide.Left ? DeviceGuideTranslator.GetString(ProFitStringKeys.SideLeft)
                        : this.Side == FittingSide.Right ? DeviceGuideTranslator.GetString(ProFitStringKeys.SideRight)
                        : string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets values.
        /// </summary>
        public IEnumerable<TemplateNameAndValue> Values
        {
            get
            {
                return _values;
            }
            set
            {
                _values = value;
            }
        }
        #endregion
    }
}
