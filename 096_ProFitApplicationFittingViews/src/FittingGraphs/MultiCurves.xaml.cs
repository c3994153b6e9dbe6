/*
 * A graph items panel that adds no code beyond loading its XAML, so its behaviour comes from
 * GraphItemsPanel and that markup.
 */
using System.Windows;
using System.Windows.Controls;

using ProFit.Application.FittingViews.Graphing;

using MathNet.Numerics.LinearAlgebra;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for MultiCurves.xaml
    /// </summary>
    public partial class MultiCurves : GraphItemsPanel
    {
        public MultiCurves()
        {
            InitializeComponent();            
        }
    }
}
