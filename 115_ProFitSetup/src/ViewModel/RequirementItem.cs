/*
 * Holds one requirement's result and the content to show for it. The check delegate runs once, in
 * the constructor, and chooses between the met and not-met content, so neither property changes
 * afterwards.
 */
using System;
using System.ComponentModel;

namespace ProFit.Setup.ViewModel
{
    public class RequirementItem : INotifyPropertyChanged
    {
        public RequirementItem(Func<bool> areRequirementsMet, object requirementsMetContent, object requirementsNotMetContent)
        {
            AreRequirementsMet = areRequirementsMet.Invoke();
            Content = AreRequirementsMet ? requirementsMetContent : requirementsNotMetContent;
        }

        public bool AreRequirementsMet { get; }

        public object Content { get; }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }
    }
}
