/*
 * Represents one entry of the installer's task list: a translation key for its text plus Active
 * and Completed flags, set by Activate and Complete. When the language changes, the LanguageChange
 * override announces Text again, so bound views re-read the translation for the new language.
 */
using ProFit.Framework.Components;
using ProFit.Setup.Translation;
using ProFitStringEnums;

namespace ProFit.Setup.ViewModel
{
    public class TaskPageItemViewModel : BaseViewModel
    {
        private ProFitInstallerStringKeys CatId { get; set; }
        private bool _active;
        private bool _completed;

        public TaskPageItemViewModel(ProFitInstallerStringKeys catId)
        {
            CatId = catId;
        }

        protected override void LanguageChange()
        {
            OnPropertyChanged("Text");
        }

        public void Activate()
        {
            Active = true;
        }

        /// <summary>
        /// Complete clears Active as well, so these two methods never leave an entry both active
        /// and completed.
        /// </summary>
        public void Complete()
        {
            Active = false;
            Completed = true;
        }

        public bool Active
        {
            get { return _active; }
            set { this.SetProperty(ref _active, value, changedProperty: "Active"); }
        }

        public bool Completed
        {
            get { return _completed; }
            set { this.SetProperty(ref _completed, value, changedProperty: "Completed"); }
        }

        public string Text
        {
            get { return InstallerTranslator.GetString(CatId); }
            set { return; }
        }
    }
}
