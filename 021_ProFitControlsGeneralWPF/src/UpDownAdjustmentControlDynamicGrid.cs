/*
 * Lays out up to three side parts in a three-column grid and shows or collapses them by the
 * supported and the current fitting side. OnInitialized creates the columns, and both dependency
 * property callbacks funnel into RefreshGrid. RefreshGrid sets the column widths and finds the
 * PART_Right, PART_Binaural and PART_Left elements by name to change their Visibility. Before
 * initialization RefreshGrid does nothing, so values set earlier take effect in the refresh at the
 * end of OnInitialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
	public class UpDownAdjustmentControlDynamicGrid : Grid
	{
		static UpDownAdjustmentControlDynamicGrid()
		{
			// CurrentSide defaults to Binaural and SupportedSide to None. With these defaults
			// RefreshGrid changes nothing: either the SideHelper check rejects the pair or the
			// switch has no None case.
			CurrentSideProperty = DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(UpDownAdjustmentControlDynamicGrid), new FrameworkPropertyMetadata(FittingSide.Binaural, OnCurrentSideChanged));
			SupportedSideProperty = DependencyProperty.Register("SupportedSide", typeof(FittingSide), typeof(UpDownAdjustmentControlDynamicGrid), new FrameworkPropertyMetadata(FittingSide.None, OnSupportedSideChanged));
		}

		#region CurrentSide DependencyProperty

		public static readonly DependencyProperty CurrentSideProperty;
		[System.ComponentModel.Category("UpDownAdjustmentControlDynamicGrid")]
		public FittingSide CurrentSide
		{
			get { return (FittingSide)GetValue(CurrentSideProperty); }
			set { SetValue(CurrentSideProperty, value); }
		}

		private static void OnCurrentSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((UpDownAdjustmentControlDynamicGrid)d).OnCurrentSideChanged(e);

		}
		/// <summary>
		/// CurrentSide has changed
		/// override this to listen for all changes of CurrenSide
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnCurrentSideChanged(DependencyPropertyChangedEventArgs e)
		{
			RefreshGrid();
		}

		#endregion

		#region SupportedSide DependencyProperty

		public static readonly DependencyProperty SupportedSideProperty;
		public FittingSide SupportedSide
		{
			get { return (FittingSide)GetValue(SupportedSideProperty); }
			set { SetValue(SupportedSideProperty, value); }
		}

		private static void OnSupportedSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)

		{
			((UpDownAdjustmentControlDynamicGrid)d).OnSupportedSideChanged(e);

		}
		/// <summary>
		/// SupportedSide has changed
		/// override this to listen for all changes of SupportSide
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnSupportedSideChanged(DependencyPropertyChangedEventArgs e)
		{
			RefreshGrid();
		}
		#endregion
		protected override void OnInitialized(EventArgs e)
		{
			// The default widths give a 1:2:1 split; in a 400-pixel grid the columns are 100, 200
			// and 100 pixels.
			var LeftColumnDef = new ColumnDefinition();
			var MiddleColumnDef = new ColumnDefinition();
			var RightColumnDef = new ColumnDefinition();
			LeftColumnDef.Width = new GridLength(.25, GridUnitType.Star);
			MiddleColumnDef.Width = new GridLength(.5, GridUnitType.Star);
			RightColumnDef.Width = new GridLength(.25, GridUnitType.Star);
			ColumnDefinitions.Add(LeftColumnDef);
			ColumnDefinitions.Add(MiddleColumnDef);
			ColumnDefinitions.Add(RightColumnDef);
			// The columns must exist before this call, because RefreshGrid returns early while
			// ColumnDefinitions is empty.
			RefreshGrid();
			base.OnInitialized(e);
		}

		private void RefreshGrid()
		{
			// Covers the window before OnInitialized, when property callbacks can already fire but
			// there are no columns to resize.
			if (ColumnDefinitions.Count <= 0) { return; }
			// Any combination the SideHelper check rejects leaves widths and visibility as they
			// were.
			if (!new SideHelper(SupportedSide).IsSideIncluded(CurrentSide)) { return; }
			switch (SupportedSide)
			{
				// With both sides supported, the current side picks the layout. A lone star column
				// takes all the width, so for Right only column 0 fills the grid even though its
				// factor is .25.
				case FittingSide.Binaural:
					// A CurrentSide outside these three cases leaves widths and visibility
					// unchanged.
					switch (CurrentSide)
					{
						case FittingSide.Right:
							ColumnDefinitions[0].Width = new GridLength(.25, GridUnitType.Star);
							ColumnDefinitions[1].Width = new GridLength(0d);
							ColumnDefinitions[2].Width = new GridLength(0d);
							FindSidePart(FittingSide.Right).Visibility = Visibility.Visible;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Collapsed;
							break;
						case FittingSide.Binaural:
							ColumnDefinitions[0].Width = new GridLength(.25, GridUnitType.Star);
							ColumnDefinitions[1].Width = new GridLength(.5, GridUnitType.Star);
							ColumnDefinitions[2].Width = new GridLength(.25, GridUnitType.Star);
							FindSidePart(FittingSide.Right).Visibility = Visibility.Visible;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Visible;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Visible;
							break;
						case FittingSide.Left:
							ColumnDefinitions[0].Width = new GridLength(0d);
							ColumnDefinitions[1].Width = new GridLength(0d);
							ColumnDefinitions[2].Width = new GridLength(.25, GridUnitType.Star);
							FindSidePart(FittingSide.Right).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Visible;
							break;
					}
					break;
				// Only column 0 keeps width. PART_Right stays visible only while CurrentSide is
				// Right; Binaural or Left collapses every part.
				case FittingSide.Right:
					ColumnDefinitions[0].Width = new GridLength(.25, GridUnitType.Star);
					ColumnDefinitions[1].Width = new GridLength(0d);
					ColumnDefinitions[2].Width = new GridLength(0d);
					switch (CurrentSide)
					{
						case FittingSide.Right:
							FindSidePart(FittingSide.Right).Visibility = Visibility.Visible;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Collapsed;
							break;
						case FittingSide.Binaural:
							FindSidePart(FittingSide.Right).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Collapsed;
							break;
						case FittingSide.Left:
							FindSidePart(FittingSide.Right).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Collapsed;
							break;
					}
					break;
				// Mirrors the Right case: only column 2 keeps width, and PART_Left is visible only
				// while CurrentSide is Left.
				case FittingSide.Left:
					ColumnDefinitions[0].Width = new GridLength(0d);
					ColumnDefinitions[1].Width = new GridLength(0d);
					ColumnDefinitions[2].Width = new GridLength(.25, GridUnitType.Star);
					switch (CurrentSide)
					{
						case FittingSide.Right:
							FindSidePart(FittingSide.Right).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Collapsed;
							break;
						case FittingSide.Binaural:
							FindSidePart(FittingSide.Right).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Collapsed;
							break;
						case FittingSide.Left:
							FindSidePart(FittingSide.Right).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Binaural).Visibility = Visibility.Collapsed;
							FindSidePart(FittingSide.Left).Visibility = Visibility.Visible;
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Looks the part up by name on every call. The named element must be reachable from this
		/// grid's name scope, because callers use the result without a null check. Sides other than
		/// Right, Left and Binaural throw.
		/// </summary>
		private FrameworkElement FindSidePart(FittingSide side)
		{
			switch (side)
			{
				case FittingSide.Right:
					return FindName("PART_Right") as FrameworkElement;
				case FittingSide.Left:
					return FindName("PART_Left") as FrameworkElement;
				case FittingSide.Binaural:
					return FindName("PART_Binaural") as FrameworkElement;
				default:
					throw (new Exception("Invalid side fed to FindSidePart"));
			}
		}

	}
}
