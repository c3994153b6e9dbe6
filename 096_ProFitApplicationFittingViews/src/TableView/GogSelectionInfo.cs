using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.TableView
{
    /// <summary>
    /// Container for the selection records of the groups inside one group of groups, identified by
    /// its index. It keeps no selection state of its own.
    /// </summary>
    public class GogSelectionInfo
    {
        public GogSelectionInfo(int index)
        {
            Index = index;
            GroupSelectionInfos = new List<GroupSelectionInfo>();
        }
        public List<GroupSelectionInfo> GroupSelectionInfos { get; private set; }
        public int Index { get; private set; }

        public void Dispose()
        {
        }
    }
}
