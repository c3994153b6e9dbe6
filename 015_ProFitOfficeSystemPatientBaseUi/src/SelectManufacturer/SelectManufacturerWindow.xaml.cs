using Zenrovio.Shared.Controls.WPF;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ProFit.OfficeSystem.PatientBase.Ui.SelectManufacturer
{
    /// <summary>
    /// Interaction logic for SelectManufacturerWindow.xaml
    /// </summary>
    public partial class SelectManufacturerWindow
        : TopMostDialog
    {
        #region Constructor

        public SelectManufacturerWindow()
        {
            // The window opens before the application loads its skin, so it takes the dialog style from the shared skin
            // dictionary itself, as VideoChatDialog does.
            Resources = System.Windows.Application.LoadComponent(new Uri("/ProFit.App;component/Skins/Common.xaml", UriKind.Relative)) as ResourceDictionary;
            Style = Resources[typeof(TopMostDialog)] as Style;

            InitializeComponent();

            // A missing or unloadable icon file is ignored; the window then keeps its default
            // icon.
            try
            {
                string assemblyFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string icon = Path.Combine(assemblyFolder, "PatientBase.ico");

                if (File.Exists(icon))
                {
                    Icon = BitmapFrame.Create(new Uri(icon));
                }
            }
            catch (Exception)
            {
                // Intentionally left blank
            }
        }

        #region Event Handlers

        /// <summary>
        /// Setting DialogResult closes the dialog with a true result.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        #endregion
    }
}
#endregion
