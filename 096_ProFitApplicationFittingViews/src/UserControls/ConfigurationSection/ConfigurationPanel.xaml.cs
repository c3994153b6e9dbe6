/*
 * Code-behind for the configuration panel. Each function tile (a Grid bound to a
 * FunctionViewModel) slides in from the left when it loads. The start of each slide is staggered
 * by the tile's row and column in the UniformGrid that lays out FunctionsItemsControl. Both
 * vm.Animate checks must pass for a tile to move: one when it loads, one when its delay runs out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.UserControls.ConfigurationSection
{
  /// <summary>
  /// Interaction logic for ConfigurationPanel.xaml
  /// </summary>
  public partial class ConfigurationPanel : UserControl
  {
    public ConfigurationPanel()
    {
      InitializeComponent();
    }

    private void Grid_Loaded(object sender,
                             RoutedEventArgs e)
    {
      var g = (Grid)sender;
      var vm = (FunctionViewModel)g.DataContext;

      // The transform starts 480 units to the left. It is attached only when Animate is set;
      // otherwise the tile is drawn in place and the later animation has nothing visible to move.
      var trans = new TranslateTransform(-480,
                                         0);
      if (vm.Animate)
      {
        g.RenderTransform = trans;
      }

      var animation = new DoubleAnimation()
      {
        Duration = new Duration(TimeSpan.FromSeconds(.5)),
        From = trans.X,
        To = 0,
        EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut }
      };
      // The column count comes from the first UniformGrid found under FunctionsItemsControl. g.Tag
      // must hold the tile's index as a boxed int, or the cast throws.
      int columns = GetVisualChild<UniformGrid>(FunctionsItemsControl)
                    .Columns;
      var pos = (int)g.Tag;
      var y = pos / columns;
      var x = pos - (y * columns);

      // The delay shrinks toward the right and grows with each row. With 3 columns and pos = 4: y
      // = 1, x = 1, sortPos = 3-1-1+1 = 2, delay = 0.35 s. With pos = 2: y = 0, x = 2, sortPos =
      // 0, delay = 0.25 s, so the top-right tile moves first.
      var sortPos = columns - 1 - x + y;
      var delay = .25 + (sortPos * .05);

      System.Windows.Application.Current.Dispatcher.DelayInvoke(TimeSpan.FromSeconds(delay),
                                                 () =>
                                                   {
                                                     // Animate is checked again when the delay ends, so
                                                     // clearing it in the meantime stops the slide.
                                                     if (vm.Animate)
                                                     {
                                                       trans.BeginAnimation(TranslateTransform.XProperty,
                                                                            animation);
                                                     }
                                                   });
    }

    /// <summary>
    /// Depth-first search that returns the first descendant of type T and stops at the first hit.
    /// It returns default (null) if no descendant matches.
    /// </summary>
    private static T GetVisualChild<T>(DependencyObject parent)
      where T : Visual
    {
      var child = default(T);
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
      {
        DependencyObject v = VisualTreeHelper.GetChild(parent,
                                                       i);
        child = v as T;
        if (child == null)
        {
          child = GetVisualChild<T>(v);
        }

        if (child != null)
        {
          break;
        }
      }

      return child;
    }

    /// <summary>
    /// Lazily yields every descendant of type T in depth-first order, each parent before its
    /// children. A null root yields nothing.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
      where T : DependencyObject
    {
      if (depObj != null)
      {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
          DependencyObject child = VisualTreeHelper.GetChild(depObj,
                                                             i);
          if (child != null && child is T tChild)
          {
            yield return tChild;
          }

          foreach (T childOfChild in FindVisualChildren<T>(child))
          {
            yield return childOfChild;
          }
        }
      }
    }
  }
}
