/*
 * Draws a ring chart on a canvas from a DataContext that is an enumerable of PiePieceViewModel,
 * with one PiePiece per item and a wedge size proportional to its Measurement. After Loaded, the
 * chart size is bound to the canvas dimensions. The pieces are rebuilt whenever EffectiveSize,
 * DisabledOpacity or the DataContext changes, and each rebuild discards the previous pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.DataLogging
{
    public partial class PieChart : UserControl
    {
        /// <summary>
        /// Diameter of the ring; Loaded binds it to the canvas ActualHeight and ActualWidth through
        /// MinimumDoubleConverter, and each change rebuilds the pieces.
        /// </summary>
        public static DependencyProperty EffectiveSizeProperty = DependencyProperty.Register("EffectiveSize", typeof(double), typeof(PieChart), new PropertyMetadata(OnEffectiveSizePropertyChanged));
        /// <summary>
        /// Passed as the converter parameter of every piece's fill binding when set; null leaves
        /// the parameter unset.
        /// </summary>
        public static readonly DependencyProperty DisabledOpacityProperty =
            DependencyProperty.Register("DisabledOpacity", typeof(double?), typeof(PieChart), new PropertyMetadata(null, OnDisabledOpacityChanged));

        public PieChart()
        {
            InitializeComponent();

            Loaded += PieChartControl_Loaded;
        }

        public double EffectiveSize
        {
            get { return (double)GetValue(EffectiveSizeProperty); }
            set { SetValue(EffectiveSizeProperty, value); }
        }

        private static void OnEffectiveSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PieChart)d).ConstructPiePieces();
        }

        public double? DisabledOpacity
        {
            get { return (double?)GetValue(DisabledOpacityProperty); }
            set { SetValue(DisabledOpacityProperty, value); }
        }

        private static void OnDisabledOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PieChart)d).ConstructPiePieces();
        }

        void PieChartControl_Loaded(object sender, RoutedEventArgs e)
        {
            var bindingToMinimum = new MultiBinding { Converter = new MinimumDoubleConverter() };
            bindingToMinimum.Bindings.Add(new Binding("ActualHeight") { Source = canvas });
            bindingToMinimum.Bindings.Add(new Binding("ActualWidth") { Source = canvas });
            bindingToMinimum.NotifyOnSourceUpdated = true;
            BindingOperations.SetBinding(this, EffectiveSizeProperty, bindingToMinimum);

            // The handler is attached only at Loaded, so a DataContext already present is drawn by
            // the direct call below.
            DataContextChanged += DataContextChangedHandler;
            if (DataContext != null)
            {
                DataContextChangedHandler(this, new DependencyPropertyChangedEventArgs());
            }
        }

        void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            ConstructPiePieces();
        }

        private void ConstructPiePieces()
        {
            // Cleared first so that a DataContext that is not a PiePieceViewModel sequence leaves
            // an empty canvas.
            canvas.Children.Clear();
            var viewModel = DataContext as IEnumerable<PiePieceViewModel>;
            if (viewModel == null)
            {
                return;
            }

            double radius = EffectiveSize / 2;
            double innerRadius = radius * 0.5;
            double centerX = radius, centerY = radius;

            // The ring is centred along the longer side: for a 200×120 canvas with EffectiveSize
            // 120, the radius is 60 and the inner radius 30, and the spare length of 80 gives an
            // offset of 100, so the centre is (100, 60).
            double unallocatedCanvasLength = Math.Max(canvas.ActualWidth, canvas.ActualHeight) - EffectiveSize;
            double offset = radius + unallocatedCanvasLength / 2;
            if (canvas.ActualWidth < canvas.ActualHeight)
            {
                centerY = offset;
            }
            else
            {
                centerX = offset;
            }

            double totalMeasurement = 0;
            foreach (var piece in viewModel)
            {
                // Add up the total so we can calculate percentages based on it.
                totalMeasurement += piece.Measurement.Measurement;
            }

            double rotationOffset = 0;
            foreach (var piece in viewModel)
            {
                // Each wedge takes its share of 360 degrees: measurements 1 and 3 total 4, giving
                // 90 and 270 degrees.
                var wedgeAngle = (piece.Measurement.Measurement) * 360 / totalMeasurement;

                // Non-empty wedges are widened by half a degree and start half a degree early, so
                // neighbouring wedges overlap and no gap shows between them.
                PiePiece p = new PiePiece()
                {
                    DataContext = piece,
                    Radius = radius,
                    InnerRadius = innerRadius,
                    CenterX = centerX,
                    CenterY = centerY,
                    WedgeAngle = wedgeAngle == 0 ? wedgeAngle : wedgeAngle + .5, //to add some overlap            
                    RotationAngle = rotationOffset - .5//rotate back slightly to cover overlap      
                };

                // The fill is computed by BrushResourceSaturationConverter from three inputs: the
                // inverted IsEnabled of the piece, the GradientBrushKey of its PiePieceViewModel
                // data context, and the piece itself.
                var mb = new MultiBinding();
                mb.Converter = new BrushResourceSaturationConverter();
                if (DisabledOpacity != null)
                {
                    mb.ConverterParameter = DisabledOpacity.Value;
                }
                var enabledbinding = new Binding(IsEnabledProperty.Name) { Source = p, Converter = new BoolInverterConverter() };
                mb.Bindings.Add(enabledbinding);

                var brushKeyBinding = new Binding("GradientBrushKey");
                mb.Bindings.Add(brushKeyBinding);

                var colorSourceBinding = new Binding { Source = p };
                mb.Bindings.Add(colorSourceBinding);

                p.SetBinding(Shape.FillProperty, mb);
                
                // Inserting at index 0 puts each later piece behind the earlier ones, so the
                // overlap at a wedge's start lies under the previous wedge.
                canvas.Children.Insert(0, p);
                rotationOffset += wedgeAngle;
            }
        }
    }
}
