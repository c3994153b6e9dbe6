using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using ProFit.Framework.Components;
using ProFit.Setup.Model;
using ProFit.Setup.ViewModel;

namespace ProFit.Setup
{
    /// <summary>
    /// Picks the installer's language: one entry for each translation file of the manufacturer's target
    /// audience (StringsForInstaller/ProFitInstaller.&lt;audience&gt;.&lt;locale&gt;.txt), starting on the
    /// one of the culture it is given (by its name, else its language), else the first. The chosen one
    /// sets the translation context.
    /// </summary>
    public partial class LanguagePage : Page
    {
        private readonly string _targetAudience;

        public event EventHandler SelectedLanguageChanged;

        public LanguagePage(string cultureName)
        {
            InitializeComponent();
            var viewModel = new LanguagePageViewModel();
            DataContext = viewModel;
            _targetAudience = viewModel.ManufacturersData.Manufacturers.First().TargetAudience;

            var prefix = "ProFitInstaller." + _targetAudience + ".";
            var languages = new Languages();
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StringsForInstaller"), prefix + "*.txt"))
            {
                var local = Path.GetFileNameWithoutExtension(file).Substring(prefix.Length);
                languages.Add(new Language { Local = local, Name = CultureInfo.GetCultureInfo(local).NativeName });
            }
            LanguageList.ItemsSource = languages;

            var culture = CultureInfo.GetCultureInfo(cultureName);
            LanguageList.SelectedItem = languages.FirstOrDefault(l => l.Local == culture.Name)
                ?? languages.FirstOrDefault(l => l.Local == culture.TwoLetterISOLanguageName)
                ?? languages.FirstOrDefault();
        }

        public string GetLocal()
        {
            return (LanguageList.SelectedItem as Language)?.Local;
        }

        private void LanguageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TranslationContext.SetContext(_targetAudience, GetLocal());
            SelectedLanguageChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
