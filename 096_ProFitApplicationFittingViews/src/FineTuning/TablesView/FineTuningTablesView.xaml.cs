/*
 * Code-behind for a WPF table view that links hover and click gestures to selection state in its
 * view models and animates grid rows. After load, the CrRowsVisible dependency property is bound
 * to the DataContext's CRRowsVisible, and each change resizes the RowDefinition heights to show
 * either the two CR rows or the max-output row. Mouse enter and leave handlers on cells, group
 * cells, channel-group sub-headers, column headers and row buttons set
 * HoverSelectionChangesOnlyFlag on the selection manager, then toggle hover flags. A click that
 * lands on the outer grid itself clears the selection. Every handler casts DataContext to
 * FineTuningTablesViewModel, and the cell and header handlers swallow any exception.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.Application.FittingViews.FineTuning.TablesView;

public partial class FineTuningTablesView
{
    /// <summary>
    ///     Identified the <see cref="CrRowsVisible" /> dependency property
    /// </summary>
    public static readonly DependencyProperty CrRowsVisibleProperty =
        DependencyProperty.Register( "CrRowsVisible", typeof( bool ), typeof( FineTuningTablesView ),
                                     new FrameworkPropertyMetadata( OnCrRowsVisibleChanged ) );

    public FineTuningTablesView()
    {
        // Loaded is attached before InitializeComponent runs, and the binding is created only in
        // OnLoaded. Because the property's default is false, no change callback fires at load
        // unless the bound value is true, so a false value keeps the row heights set in XAML.
        Loaded += OnLoaded;
        InitializeComponent();
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
        // A Binding with no Source resolves the path against this control's DataContext. Loaded
        // can fire again when the control is re-attached; calling SetBinding again then replaces
        // the earlier binding.
        SetBinding( CrRowsVisibleProperty, new Binding( "CRRowsVisible" ) );
    }

    /// <summary>
    /// Gets or sets CrRowsVisible. This is a bindable wrapper for the CRRowsVisible property on the DataContext.
    /// When this property changes, it animates the visibility of the CR rows.
    /// </summary>
    public bool CrRowsVisible
    {
        get => (bool) GetValue( CrRowsVisibleProperty );
        set => SetValue( CrRowsVisibleProperty, value );
    }

    /// <summary>
    /// Animation is driven entirely by the view model's CRRowsVisible read in
    /// AnimateCenterButtonGridRows, not by args.NewValue. The two agree while the binding is in
    /// place.
    /// </summary>
    private static void OnCrRowsVisibleChanged( DependencyObject o, DependencyPropertyChangedEventArgs args )
    {
        (o as FineTuningTablesView).AnimateCenterButtonGridRows();
    }

    /// <summary>
    /// The sender is expected to be a ContentControl whose Content is the cell's view model. An
    /// invalid cast, for example a DataContext of another type, ends in the empty catch, so the
    /// hover is silently ignored.
    /// </summary>
    private void OnCellMouseEnter(object sender, MouseEventArgs e)
    {
        try
        {
            var cc = (System.Windows.Controls.ContentControl) sender;
            var vm = (FineTuningTablesViewModel) DataContext;
            
            // This is set before any hover state changes, on every enter path in this view.
            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            // Pattern matching picks where the hover flag lives: a plain cell keeps it on its
            // CellSelectionInfo, while a compression-ratio cell holds it directly. Any other
            // content only sets the manager flag.
            switch (cc.Content)
            {
                case SingleCellViewModel scvm:
                    scvm.CellSelectionInfo.HoverSelected = true;
                    break;
                case SingleCompressionRatioCellViewModel scrvm:
                    scrvm.HoverSelected = true;
                    break;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// This mirrors OnCellMouseEnter with the same content dispatch and clears the hover flag that
    /// the enter handler set.
    /// </summary>
    private void OnCellMouseLeave(object sender, MouseEventArgs e)
    {
        try
        {
            var cc = (System.Windows.Controls.ContentControl) sender;
            var vm = (FineTuningTablesViewModel) DataContext;
            
            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            switch (cc.Content)
            {
                case SingleCellViewModel scvm:
                    scvm.CellSelectionInfo.HoverSelected = false;
                    break;
                case SingleCompressionRatioCellViewModel scrvm:
                    scrvm.HoverSelected = false;
                    break;
            }
        }
        catch{}
    }

    /// <summary>
    /// Group cells are reached through IGroupCellViewModel, so each implementation decides which of
    /// its cells take the hover.
    /// </summary>
    private void OnCellGroupMouseEnter( object sender, MouseEventArgs e )
    {
        try
        {
            var cvm = (IGroupCellViewModel)((System.Windows.Controls.ContentControl) sender).Content;
            var vm = (FineTuningTablesViewModel) DataContext;

            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            // The suppress context is held only around the SetHoverSelectEnable call. Disposal at
            // the end of the using block releases it even if that call throws.
            using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                cvm.SetHoverSelectEnable(true);
            }
        }
        catch
        {

        }
    }

    private void OnCellGroupMouseLeave( object sender, MouseEventArgs e )
    {
        try
        {
            var cvm = (IGroupCellViewModel)((System.Windows.Controls.ContentControl) sender).Content;
            var vm = (FineTuningTablesViewModel) DataContext;
            
            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                cvm.SetHoverSelectEnable( false );
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Hovering a channel-group sub-header marks every cell of every channel in that group. For
    /// example, 2 channels with 3 cells each set 6 flags inside one suppress scope.
    /// </summary>
    private void OnGroupSubHeaderMouseEnter( object sender, MouseEventArgs e )
    {
        try
        {
            var cg = (ChannelGroup)((System.Windows.Controls.ContentControl) sender).Content;
            var vm = (FineTuningTablesViewModel) DataContext;

            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                cg.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(
                    chanSI => chanSI.CellSelectionInfos.ForEach( csi => csi.HoverSelected = true ) );
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// This clears exactly the set of cells marked by OnGroupSubHeaderMouseEnter, under the same
    /// suppress scope.
    /// </summary>
    private void OnGroupSubHeaderMouseLeave( object sender, MouseEventArgs e )
    {
        try
        {
            var cg = (ChannelGroup)((System.Windows.Controls.ContentControl) sender).Content;
            var vm = (FineTuningTablesViewModel) DataContext;

            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                cg.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(
                    chanSI => chanSI.CellSelectionInfos.ForEach( csi => csi.HoverSelected = false ) );
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// A column header stands for one channel, so only that channel's cells are hover-marked.
    /// </summary>
    private void OnColumnHeaderMouseEnter( object sender, MouseEventArgs e )
    {
        try
        {
            var channel = (Channel)((System.Windows.Controls.ContentControl) sender).Content;
            var vm = (FineTuningTablesViewModel) DataContext;

            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                channel.ChannelSelectionInfo.CellSelectionInfos.ForEach( csi => csi.HoverSelected = true );
            }
        }
        catch
        {
        }
    }

    private void OnColumnHeaderMouseLeave( object sender, MouseEventArgs e )
    {
        try
        {
            var channel = (Channel)((System.Windows.Controls.ContentControl) sender).Content;
            var vm = (FineTuningTablesViewModel) DataContext;

            vm.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
            using (vm.FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                channel.ChannelSelectionInfo.CellSelectionInfos.ForEach( csi => csi.HoverSelected = false );
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The button's own DataContext is a DualCompressionFittingViewModel, separate from the view's
    /// DataContext that supplies the selection manager. There is no try block here, so a wrong type
    /// throws InvalidCastException, and a non-FrameworkElement sender gives a null reference.
    /// </summary>
    private void AllButton_MouseEnter( object sender, MouseEventArgs e )
    {
        var tablesVM = (FineTuningTablesViewModel) DataContext;
        tablesVM.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllGainCells( true );
    }

    /// <summary>
    /// Unlike the enter handler, this does not set HoverSelectionChangesOnlyFlag before clearing
    /// the hover.
    /// </summary>
    private void AllButton_MouseLeave( object sender, MouseEventArgs e )
    {
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllGainCells( false );
    }

    /// <summary>
    /// The row buttons all follow the pattern of the All button. Each one passes a CurveInputLevel
    /// so that only the cells on that row are hover-marked.
    /// </summary>
    private void LoudButton_MouseEnter( object sender, MouseEventArgs e )
    {
        var tablesVM = (FineTuningTablesViewModel) DataContext;
        tablesVM.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.Loud, true );
    }

    private void LoudButton_MouseLeave( object sender, MouseEventArgs e )
    {
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.Loud, false );
    }

    private void AverageButton_MouseEnter( object sender, MouseEventArgs e )
    {
        var tablesVM = (FineTuningTablesViewModel) DataContext;
        tablesVM.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.Average, true );
    }

    private void AverageButton_MouseLeave( object sender, MouseEventArgs e )
    {
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.Average, false );
    }

    private void SoftButton_MouseEnter( object sender, MouseEventArgs e )
    {
        var tablesVM = (FineTuningTablesViewModel) DataContext;
        tablesVM.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.Soft, true );
    }

    private void SoftButton_MouseLeave( object sender, MouseEventArgs e )
    {
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.Soft, false );
    }

    /// <summary>
    /// MaxOutput is the row whose RowDefinition is shown or hidden by the CR animations.
    /// </summary>
    private void MaxOutputButton_MouseEnter( object sender, MouseEventArgs e )
    {
        var tablesVM = (FineTuningTablesViewModel) DataContext;
        tablesVM.FineTuningSelectionManager.HoverSelectionChangesOnlyFlag = true;
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.MaxOutput, true );
    }

    private void MaxOutputButton_MouseLeave( object sender, MouseEventArgs e )
    {
        var vm = (DualCompressionFittingViewModel) ( sender as FrameworkElement ).DataContext;
        vm.HoverSelectAllCellsOnRow( CurveInputLevel.MaxOutput, false );
    }

    /// <summary>
    /// Animate the center button grid rows (CR1, Average, CR2) based on if CR values are visible or not.
    /// </summary>
    private void AnimateCenterButtonGridRows()
    {
        // A null DataContext is tolerated by the check below, but a non-null DataContext of
        // another type throws on this direct cast.
        FineTuningTablesViewModel viewModel = (FineTuningTablesViewModel) DataContext;

        // We don't animate the rows for music programs.
        if ( viewModel != null && !viewModel.IsDedicatedMusic )
        {
            // True shows CR1 and CR2 and hides max output, while false does the reverse. The
            // Average row is never animated, so it stays visible in both states.
            if ( viewModel.CRRowsVisible )
            {
                AnimateShowCRRows();
            }
            else
            {
                AnimateShowMPORow();
            }
        }
    }

    /// <summary>
    /// Animates to show CR1, Average, and CR2 rows and hide MPO row.
    /// </summary>
    private void AnimateShowCRRows()
    {
        ObjectAnimationUsingKeyFrames hideMpoAnim = TableControlAnimations.GetHideRowAnimation();
        // BeginAnimation uses the default SnapshotAndReplace handoff, so a quick toggle replaces a
        // running animation and continues from the current height.
        _rowDefMaxOutput.BeginAnimation( RowDefinition.HeightProperty, hideMpoAnim );
        
        ObjectAnimationUsingKeyFrames showCrAnim = TableControlAnimations.GetShowRowAnimation();
        // One animation object is applied to both CR rows, so they move in step.
        _rowDefCR1.BeginAnimation( RowDefinition.HeightProperty, showCrAnim );
        _rowDefCR2.BeginAnimation( RowDefinition.HeightProperty, showCrAnim );
    }

    /// <summary>
    /// Animates to show Average and MPO rows and hide CR1 and CR2 rows.
    /// </summary>
    private void AnimateShowMPORow()
    {
        // This is the inverse of AnimateShowCRRows, with the show and hide animations swapped
        // between the max-output row and the CR rows.
        ObjectAnimationUsingKeyFrames showMpoAnim = TableControlAnimations.GetShowRowAnimation();
        _rowDefMaxOutput.BeginAnimation( RowDefinition.HeightProperty, showMpoAnim );
        
        ObjectAnimationUsingKeyFrames hideCrAnim = TableControlAnimations.GetHideRowAnimation();
        _rowDefCR1.BeginAnimation( RowDefinition.HeightProperty, hideCrAnim );
        _rowDefCR2.BeginAnimation( RowDefinition.HeightProperty, hideCrAnim );
    }

    /// <summary>
    /// OnMouseDown (for the entire UserControl). Only deselect if any area other than the table cells are clicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UIElement_OnMouseDown( object sender, MouseButtonEventArgs e )
    {
        // OriginalSource is the deepest element hit. Only a click directly on _outerGrid counts,
        // so clicks on cells, headers or buttons inside it never deselect.
        if( e.OriginalSource.Equals( _outerGrid )) 
        {
            DeselectAllCells();
        }
    }

    private void DeselectAllCells()
    {
        var tablesVM = ( FineTuningTablesViewModel ) DataContext;
        // This goes through the selection manager exposed by DualCompressionFittingViewModel
        // rather than the FineTuningSelectionManager property used by the hover handlers.
        tablesVM.DualCompressionFittingViewModel.FineTuningSelectionManager.DeselectAllCells();
        // The recalculation runs after the deselect so that the up and down buttons reflect the
        // now-empty selection; reversing the order would compute from the old selection.
        tablesVM.DualCompressionFittingViewModel.RecalcSelectedCellsForUpDownButton();
    }
}
