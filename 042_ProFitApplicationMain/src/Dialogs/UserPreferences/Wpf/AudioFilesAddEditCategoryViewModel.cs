namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using Zenrovio.Shared.Framework.MVVM;
    using Framework.Components;
    using ProFit.Application.GlobalViews.AudioFiles;
    using ProFit.Controls.CustomMessageCore;
    using ProFitStringEnums;

    /// <summary>
    /// View model for the category add/edit control
    /// </summary>
    public class AudioFilesAddEditCategoryViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// The Dialog's CloseCommand occurred
        /// </summary>
        public EventHandler CloseCommandExecuted;

        /// <summary>
        /// The audio files management manager
        /// </summary>
        private AudioFilesManagementManager _audioFilesManagementManager;

        /// <summary>
        /// The category
        /// </summary>
        private Category _category;

        /// <summary>
        /// The ok command
        /// </summary>
        private ICommand _okCommand;

        /// <summary>
        /// The cancel command
        /// </summary>
        private ICommand _cancelCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioFilesAddEditCategoryViewModel" /> class.
        /// </summary>
        /// <param name="audioFilesManagementManager">The audio files management manager.</param>
        /// <param name="category">The category.</param>
        public AudioFilesAddEditCategoryViewModel(AudioFilesManagementManager audioFilesManagementManager, Category category)
        {
            this._audioFilesManagementManager = audioFilesManagementManager;
            this._category = category;
            // Edit mode; the category passed in must not be null, and this category is excluded
            // from the duplicate-name check.
            this.CategoryName = category.DisplayName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioFilesAddEditCategoryViewModel" /> class.
        /// </summary>
        /// <param name="audioFilesManagementManager">The audio files management manager.</param>
        public AudioFilesAddEditCategoryViewModel(AudioFilesManagementManager audioFilesManagementManager)
        {
            // Add mode; the category stays null until OK creates one.
            this._audioFilesManagementManager = audioFilesManagementManager;
        }

        #region commands
        /// <summary>
        /// Gets the ok command. This is called when the user has inputted a name and is ready to 
        /// create an AudioGroup/Category
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return this._okCommand ?? (this._okCommand = new DelegateCommand((o) =>
                    {
                        string name = this.CategoryName;
                        // The command is also disabled for blank names, so this guard only covers
                        // a call made without checking CanExecute.
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            return;                            
                        }
                        // Category names must be unique; the check is exact and case-sensitive, so
                        // "Music" and "music" may both exist.
                        if (this._audioFilesManagementManager.Categories.Any(f => f != this._category && f.DisplayName == name))
                        {
                            this.DisplayDuplicateCategoryMessageBox(name);
                            return;
                        }

                        if (this._category != null)
                        {
                            this._category.DisplayName = name;
                            this._audioFilesManagementManager.UpdateCategory(this._category);
                        }
                        else
                        {
                            // A new category starts with an empty file list and a fresh GUID as
                            // its ID.
                            this._category = new Category()
                            {
                                ID = Guid.NewGuid().ToString(),
                                Type = "Custom",
                                DisplayName = name,
                                AudioFiles = new List<AudioFile>()
                            };
                            this._audioFilesManagementManager.AddCategory(this._category);
                        }
                        this.FireCloseCommandExecuted();
                    }, (o) => !string.IsNullOrWhiteSpace(this.CategoryName)));
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public ICommand CancelCommand
        {
            get
            {
                return this._cancelCommand ?? (this._cancelCommand = new DelegateCommand((o) =>
                    {
                        this.FireCloseCommandExecuted();
                    }));
            }
        }
        #endregion

        /// <summary>
        /// Fires the close command executed.
        /// </summary>
        private void FireCloseCommandExecuted()
        {
            var handler = this.CloseCommandExecuted;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        private string _categoryName = string.Empty;

        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>
        /// The name of the category.
        /// </value>
        public string CategoryName
        { 
            get
            {
                return this._categoryName;
            }
            set 
            {
                if (this.SetProperty(ref this._categoryName, value, "CategoryName"))
                {
                    ((DelegateCommand)this.OKCommand).FireCanExecuteChanged();
                }
            } 
        }

        /// <summary>
        /// Displays the duplicate category message box.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        private void DisplayDuplicateCategoryMessageBox(string categoryName)
        {
            SimpleCustomWpfMessageBox.Show(string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.IDS_PRO_USER_PREFERENCES_DUPLICATE_CATEGORY_NAME), 
                categoryName),
               UITranslator.GetString(ProFitStringKeys.IDS_PRO_USER_PREFERENCES_DUPLICATE_CATEGORY_NAME_TITLE),
               Shared.Framework.MVVM.MessageBoxButtons.OK,
               CustomMessageBoxIcon.Information);
        }
    }
}
