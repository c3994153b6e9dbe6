/*
 * Holds one session's description, date, side and actions for display; Actions is an untyped
 * sequence, and only IsSelected raises change notification.
 */
using System;
using System.Collections;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;

namespace ProFit.Application.GlobalViews.Toast
{
    public class SessionViewModel : PropertyChangedViewModel
    {
        private bool _isSelected = false;
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public IEnumerable Actions { get; set; }
        public FittingSide Side { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
    }
}
