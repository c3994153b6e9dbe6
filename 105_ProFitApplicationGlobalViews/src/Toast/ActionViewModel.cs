/*
 * Wraps an office system item as a selectable display row, copying the values it needs once at
 * construction. The item constructor reads side, product name, custom description and user
 * initials only when the item is a fitting. It then maps the office side onto a fitting side and
 * keeps the item itself in OfficeSystemObject. Only IsSelected raises change notification. Later
 * changes to any other property are not announced to bound views.
 */
using System;
using ProFit.OfficeSystem;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;

namespace ProFit.Application.GlobalViews.Toast
{
    public class ActionViewModel : PropertyChangedViewModel, IActionViewModel
    {
        private bool    _isSelected = false;

        /// <summary>
        /// Leaves every property at its type default; nothing is copied from an item.
        /// </summary>
        public ActionViewModel()
        {
        }

        public ActionViewModel(IOfficeSystemItem item)
        {
            // Both sides start as None, so non-fittings, and fittings whose side is neither Left
            // nor Right, end with FittingSide.None.
            OfficeSystemSide    side = OfficeSystemSide.None;
            FittingSide         pfSide = FittingSide.None;

            if (item is IOfficeSystemFitting fitting)
            {
                side                = fitting.Side;
                ProductName         = (fitting).ProductName;
                CustomDescription   = fitting.CustomDescription;
                IsFitting           = true;
                UserInitials        = item.UserInitials;
            }
            else
            {
                IsFitting = false;
            }

            if (side == OfficeSystemSide.Left)
            {
                pfSide = FittingSide.Left;
            }
            else if (side == OfficeSystemSide.Right)
            {
                pfSide = FittingSide.Right;
            }

            CreateDate      = item.CreateDate;
            CreateTime      = item.CreateDate.ToShortTimeString();
            Description     = item.FullDescription;
            // Evaluated after the fitting branch; for a non-fitting CustomDescription is never set
            // here, so this is false.
            HasCustomDescription    = !string.IsNullOrEmpty( CustomDescription );
            OfficeSystemObject      = item;
            Side            = pfSide;
            DisplaySide     = pfSide;
                           
            IsSelected      = false;
        }

        public object OfficeSystemObject { get; set; }

        public DateTime     CreateDate { get; set; }
        public string       Description { get; set; }
        public FittingSide  Side { get; set; }
        public bool         IsSelected 
        { 
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public FittingSide  DisplaySide { get; set; }
        public bool         IsFirstActionInSession { get; set; }
        /// <summary>
        /// Recomputed on every read from CreateDate, whereas CreateTime is a string fixed when the
        /// item constructor runs.
        /// </summary>
        public string       ShortDate   { get { return CreateDate.ToShortDateString(); } }
        public string       CreateTime  { get; set; }
        public string       UserInitials { get; set; }
        public string       CustomDescription { get; set; }
        public bool         HasCustomDescription { get; set; } 
        public string       ProductName { get; set; }
        public bool         IsFitting { get; set; }
        public bool         IsOrder     { get; set; }
        public ActionViewModel Sibling { get; set; }
    }
}
