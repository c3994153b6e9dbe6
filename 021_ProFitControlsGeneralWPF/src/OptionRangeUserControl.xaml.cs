/*
 * Code-behind for a control whose grid cells each hold a GraphicButton bound to an
 * IOptionAdjustmentChoice. A click or hover on a cell adds that button's side to the choice's
 * SelectedSide or SidePreviewed. The cell handlers pass the cell's first child to SetSelectedSide
 * or SetPreviewedSide. Those map the button to a side by its name, add or remove that side through
 * SideHelper, and write the merged value back. Adding a side needs the choice to be enabled;
 * removing it does not.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
	/// <summary>
	/// Single/binaural option control for left/right/binaural options
	/// </summary>
	public partial class OptionRangeUserControl : UserControl
    {
        public OptionRangeUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When isSelected is false the button's side is cleared from SelectedSide even if the
        /// choice is disabled; otherwise it is added only while the choice is enabled. A button
        /// that maps to FittingSide.None changes nothing.
        /// </summary>
        private void SetSelectedSide(GraphicButton button, bool isSelected)
        {
            FittingSide buttonSide = GetButtonSide(button);

            if (buttonSide != FittingSide.None)
            {
                var current = (IOptionAdjustmentChoice)button.DataContext;
                var sideHelper = new SideHelper(current.SelectedSide);

                if (!isSelected)
                {
                    // Remove side from selection
                    sideHelper.Remove(buttonSide);
                    current.SelectedSide = sideHelper.Side;
                }
                else if (current.IsEnabled)
                {
                    sideHelper.Add(buttonSide);
                    current.SelectedSide = sideHelper.Side;
                }
            }

        }

        /// <summary>
        /// Same merge as SetSelectedSide, applied to SidePreviewed for hover. Removal skips the
        /// IsEnabled check, so leaving a cell clears its preview even after the choice has become
        /// disabled.
        /// </summary>
        private void SetPreviewedSide(GraphicButton button, bool isPreviewed)
        {
            FittingSide buttonSide = GetButtonSide(button);

            if (buttonSide != FittingSide.None)
            {
                var current = (IOptionAdjustmentChoice)button.DataContext;
                var sideHelper = new SideHelper(current.SidePreviewed);

                if (!isPreviewed)
                {
                    // Remove side from selection
                    sideHelper.Remove(buttonSide);
                    current.SidePreviewed = sideHelper.Side;
                }
                else if (current.IsEnabled)
                {
                    sideHelper.Add(buttonSide);
                    current.SidePreviewed = sideHelper.Side;
                }
            }
        }

        
        /// <summary>
        /// Click event handler for the grid cells.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Grid clickedGrid = (Grid)sender;

            // Only a cell whose first child is a GraphicButton reacts; empty cells and cells with
            // other content are ignored.
            if (clickedGrid.Children.Count > 0 && clickedGrid.Children[0] is GraphicButton)
            {
                SetSelectedSide((GraphicButton)clickedGrid.Children[0], true);
            }
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid clickedGrid = (Grid)sender;

            if (clickedGrid.Children.Count > 0 && clickedGrid.Children[0] is GraphicButton)
            {
                SetPreviewedSide((GraphicButton)clickedGrid.Children[0], true);
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid clickedGrid = (Grid)sender;

            if (clickedGrid.Children.Count > 0 && clickedGrid.Children[0] is GraphicButton)
            {
                SetPreviewedSide((GraphicButton)clickedGrid.Children[0], false);
            }
        }

        /// <summary>
        /// Maps by the button's XAML name: only "binauralButton" yields a side (Right). Any other
        /// name gives None, which both callers treat as no-op.
        /// </summary>
        private FittingSide GetButtonSide(GraphicButton button)
        {
            switch (button.Name)
            {
                case "binauralButton":
                    return FittingSide.Right;
                default:
                    return FittingSide.None;

            }
        }
    }


}
