/*
 * Handles clicks in a patient's session tree. Clicking a non-audiogram session passes it to the
 * shared PatientBaseRoot state and runs the view model's select command, while clicking an
 * audiogram session shows it read-only in a popup at the clicked item. Both paths need a
 * PatientBrowserViewModel DataContext, a selected patient without a parent and
 * CanSelectPatientSession set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ProFit.Application.GlobalViews.AudiogramEditor;
using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    /// <summary>
    /// Interaction logic for PatientDetails.xaml
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    public partial class PatientDetails
    {
        public PatientDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reacts only when the clicked TreeViewItem's header is a PatientBaseAction; if
        /// GetSessionActionWithBlobs returns null, nothing happens.
        /// </summary>
        private void SessionClick(object sender, MouseButtonEventArgs e)
        {
            if (((TreeViewItem)sender).Header is PatientBaseAction patientBaseAction)
            {
                if (patientBaseAction.DataType.Code != HimsaDataType.Audiogram)
                {
                    if (DataContext is PatientBrowserViewModel viewModel
                        && !viewModel.SelectedPatient.HasParent
                        && viewModel.CanSelectPatientSession)
                    {
                        var action = viewModel.GetSessionActionWithBlobs(patientBaseAction);
                        if (action != null)
                        {
                            // A session whose module id fails validation is ignored, so no
                            // selection takes place.
                            if (viewModel.ValidateModuleId(action.ModuleId))
                            {
                                // The session action and its flag are stored on the shared
                                // instance before the command runs, so they are in place when
                                // selection proceeds.
                                PatientBaseRoot.Instance.PatientBrowserSessionAction = action;
                                PatientBaseRoot.Instance.PatientBrowserSessionSelected = true;

                                viewModel.SelectPatientCommand.Execute(null);
                                // The three trace entries are written in this order, and only when
                                // tracing is enabled.
                                if (PatientBaseRoot.TraceEnabled)
                                {
                                    PatientBaseTrace.Info(LoggingCategory.UserAction, Comment.ExitPatientBaseEntryView);
                                    PatientBaseTrace.Info(LoggingCategory.UserAction, Comment.SelectPatient);
                                    PatientBaseTrace.Info(LoggingCategory.UserAction, Comment.EnterModule);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (DataContext is PatientBrowserViewModel viewModel
                        && !viewModel.SelectedPatient.HasParent
                        && viewModel.CanSelectPatientSession)
                    {
                        var action = viewModel.GetSessionActionWithBlobs(patientBaseAction);
                        // The audiogram format is carried over by its integer value, so both
                        // format enums must number each format the same way.
                        if (action != null)
                        {
                            //Create a dataContext for Audiogram structure
                            var audiogramData = new ReadonlyAudiogramData
                            {
                                AudiogramByteData = action.GetPublicData(),
                                AudiogramDataFormat = (OfficeSystemAudiogramFormat)(int)action.DataType.Format
                            };

                            //Set the DataContext
                            ReadOnlyAudiogram.AudiogramData = audiogramData;

                            //now Open Popup
                            AudiogramPopup.PlacementTarget = sender as UIElement;
                            AudiogramPopup.IsOpen = true;
                        }
                    }
                }
            }
        }

        private void PopupClose(object sender, MouseButtonEventArgs e)
        {
            AudiogramPopup.IsOpen = false;
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Starts from the clicked text block, walks up to the nearest TreeViewItem and flips
            // its IsExpanded.
            TreeViewItem treeViewItem = FindParent<TreeViewItem>(sender as TextBlock);
            treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
        }

        /// <summary>
        /// Recursively walks the visual tree upward from child's parent and returns the first
        /// ancestor that is a T, or null once the root is passed; child itself is never returned
        /// even if it is a T.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                return null;

            T typedParent = parent as T;

            if (typedParent != null)
                return typedParent;

            return FindParent<T>(parent);
        }
    }
}
