/*
 * Plain data holders: a Category pairs an enum-style name and a display name with a list of
 * CategoryItem entries, each carrying only an item name.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Framework.Components;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Indicators
{
    public class Category
    {
        public string CategoryEnumName { get; set; }

        public string CategoryName { get; set; }

        public List<CategoryItem> ItemList { get; set; }
    }

    public class CategoryItem
    {
        public string ItemName { get; set; }
    }
}
