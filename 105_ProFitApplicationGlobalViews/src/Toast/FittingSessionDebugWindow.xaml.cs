/*
 * Shows a debug window listing the stored items of one fitting session. The constructor loads the
 * session again with a new instance and collects its journal, then the right-side and left-side
 * aids, not-fit aids, fittings and real-ear measurements. It fetches each item's debug data and
 * size and binds them through a small view model. The copy buttons find their item through the
 * clicked button's DataContext and put either the debug text or a serialized fitting session on
 * the clipboard.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ProFit.OfficeSystem;
using ProFit.Framework.Components;
using ProFit.Application.MVC;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Interaction logic for FittingSessionDebugWindow.xaml
    /// </summary>
    public partial class FittingSessionDebugWindow : Window
    {
        public FittingSessionDebugWindow(FittingSessionViewModel fittingSession)
        {
            InitializeComponent();

            // Create new session, replacing the serialized objects
            fittingSession = new FittingSessionViewModel(
                OfficeSystemLibrary.Instance.GetSession(
                    fittingSession.Session.Items.First(), 
                    newInstance: true));
            
            // The call order sets the list order: the journal, then every right-side item, then
            // every left-side item.
            var items = new List<FittingSessionItemDebugViewModel>();
            TryAddItem(items, fittingSession.Session.Journal);
            TryAddItem(items, fittingSession.Session.HearingAids.Right);
            TryAddItem(items, fittingSession.Session.HearingAidsNotFit.Right);
            TryAddItem(items, fittingSession.Session.Fittings.Right);
            TryAddItem(items, fittingSession.Session.RealEarMeasurements.Right);
            TryAddItem(items, fittingSession.Session.HearingAids.Left);
            TryAddItem(items, fittingSession.Session.HearingAidsNotFit.Left);
            TryAddItem(items, fittingSession.Session.Fittings.Left);
            TryAddItem(items, fittingSession.Session.RealEarMeasurements.Left);

            DataContext = new FittingSessionDebugViewModel { FittingSession = fittingSession, Items = items };
        }

        private void TryAddItem(List<FittingSessionItemDebugViewModel> items, IOfficeSystemItem item)
        {
            // Sessions can lack any of these items, for example a one-sided fitting, so a null
            // item adds no entry.
            if (item == null)
            {
                return;
            }

            // Fetches the current stored data in its debug form, so the Data and Size shown are
            // taken when the window opens.
            var data = ((OfficeSystemItem)item).Fetch(debug: true);

            // Data and Size come from the fetched tuple.
            items.Add(new FittingSessionItemDebugViewModel { Item = item, Data = data.debugData, Size = data.size });
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is disposed only when the method returns, so it stays while the
            // message box is open.
            using var _ = ApplicationCursorManager.SetDisposableCursor(CursorType.Wait);
            // If the sender is not a Button bound to an item view model, an empty string is
            // copied.
            Clipboard.SetText((sender as Button)?.DataContext is FittingSessionItemDebugViewModel context ? context.Data : "");
            MessageBox.Show("Copied!", "Success");
        }

        private void CopyPRINOZO_Click(object sender, RoutedEventArgs e)
        {
            using var _ = ApplicationCursorManager.SetDisposableCursor(CursorType.Wait);
            // Only fitting items whose data provides the PRINOZO serializer can be copied this way.
            // Any other item shows an error.
            if ((sender as Button)?.DataContext is FittingSessionItemDebugViewModel {
                // This matches only when Item is an IOfficeSystemFitting whose Data implements
                // IFittingStateSerializer, and it binds that Data to provider.
                Item: IOfficeSystemFitting { Data: IFittingStateSerializer provider } 
            })
            {
                var serializedFitting = provider.SerializedDORMEREX2FittingSession;
                Clipboard.SetText(serializedFitting);
                MessageBox.Show("Copied PRINOZO fitting session serialization!", "Success");
            }
            else
            {
                MessageBox.Show("Unexpected item/content!", "Error");
            }
        }
    }

    class FittingSessionDebugViewModel
    {
        public FittingSessionViewModel FittingSession { get; set; }
        public List<FittingSessionItemDebugViewModel> Items { get; set; }
    }

    class FittingSessionItemDebugViewModel
    {
        /// <summary>
        /// This reads Item, so it expects Item to be set, which TryAddItem ensures for every entry
        /// it adds.
        /// </summary>
        public string ItemType => this.Item.GetType().Name;
        public IOfficeSystemItem Item { get; set; }
        public string Data { get; set; }
        public long Size { get; set; }
    }
}
