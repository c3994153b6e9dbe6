/*
 * Code-behind for the log files view; its constructor only loads the control's XAML markup through
 * InitializeComponent, and the class holds no other logic.
 */
using System.IO.Compression;
using System.Windows.Controls;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Framework.MVVM;
using Win32Mapi;

namespace ProFit.Framework.UnhandledExceptions
{
	/// <summary>
	/// Interaction logic for ProFitLogFilesView.xaml
	/// </summary>
	public partial class ProFitLogFilesView : UserControl
	{
		public ProFitLogFilesView()
		{
			InitializeComponent();
		}
	}
}
