/*
 * Header view model for a group of channel groups. Its collapsed state is derived from the child
 * ChannelGroups rather than stored. The list starts empty and is filled from outside after
 * construction.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ProFit.Application.FittingViews.TableView
{
    public class Gog : PropertyChangedViewModel, IGog
    {
        private GogSelectionInfo _gogSelectionInfo;

        public GogSelectionInfo GogSelectionInfo => _gogSelectionInfo;

        public string AutomationId { get; private set; }

        public Gog(FittingSide side, int index, GogSelectionInfo gogSelectionInfo)
        {
            _gogSelectionInfo = gogSelectionInfo;
            Index = index;
            AutomationId = string.Format(CultureInfo.InvariantCulture, "GroupOfGroupsHeader_{0}_Index={1}", side, index);
            ChannelGroups = new List<ChannelGroup>();
        }

        public int GroupCount { get; set; }

        public bool Collapsed
        {
            get
            {
                // TrueForAll on an empty list is true, so a Gog with no groups reads as collapsed.
                return ChannelGroups.TrueForAll(grp => grp.Collapsed);
            }
            set
            {
                // The value is pushed to every child, and Collapsed is announced even when nothing
                // changed, so bindings always re-read the derived value.
                foreach (var cg in ChannelGroups)
                {
                    cg.Collapsed = value;
                }

                OnPropertyChanged("Collapsed");
            }
        }

        public int Index { get; private set; }

        public string HeaderLabel { get; set; }

        public List<ChannelGroup> ChannelGroups { get; private set; }

        public void Dispose()
        {
            
        }
    }
}
