/*
 * Builds the real-time overlay elements of a fitting graph once, on first load: per-channel bars,
 * connecting lines with point markers, and max-level marks, all added as children of this graph
 * items panel. The channel list comes from the instrument for the view model's side and is kept in
 * _rtdChannels. After the enclosing GraphControl has been found, AddRealTimeBars, AddRealTimeLines
 * and AddRealTimeMaxLevelIndicators each iterate that list in turn. No element is updated by code
 * afterwards; each gets its position, size, fill and visibility from bindings to RealTimeData
 * paths on the DataContext, through converters given the channel or its index. Channels flagged
 * IgnoredDuringFrequencyLowering get a multi-binding that also watches the frequency translation
 * state, while the others use a plain bool-to-visibility binding through a resource converter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.FittingLogicCore.RealTime;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.ComponentModel;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for RealTimeElements.xaml
    /// </summary>
    public partial class RealTimeElements : GraphItemsPanel
    {
        /// <summary>
        /// The binding paths built below start from this name, so they resolve against a
        /// RealTimeData property of the inherited DataContext unless a Source is set. Changing it
        /// renames every such path at once.
        /// </summary>
        private static readonly string _realTimeViewModelBindingName = "RealTimeData";
        /// <summary>
        /// Path of the live data frame. The Y, height and coordinate bindings read it OneWay, so
        /// new frames flow from the view model to the elements and nothing is written back.
        /// </summary>
        private static readonly string _realTimeDataFrameBindingName = _realTimeViewModelBindingName + ".RealTimeDataFrame";
        /// <summary>
        /// Resource key looked up with FindResource for each plain visibility binding. The lookup
        /// throws if no resource with this key is reachable from this element.
        /// </summary>
        private static readonly string _visibleIfTrueConverterName = "visibleIfTrueConverter";

        public RealTimeElements()
        {
            this.InitializeComponent();
            // Setup waits for Loaded because the handler needs the enclosing GraphControl, found
            // through the logical tree, and the DataContext.
            this.Loaded += new RoutedEventHandler(RealTimeElements_Loaded);
        }

        #region Fields

        // Height of the Elements for the real time overlays in the graph plot area.
        // We want this to be higher than most arbitrary elements, 
        // but under the ones that make up the legend of those elements
        private const int RT_ZIndex = 150;

        #region DummyLogarithmicAxis
        /// <summary>
        /// Builds a logarithmic axis that belongs to no graph, spanning min to max over pixLength
        /// pixels. Here it only converts between frequency and pixel when sizing bars and max
        /// marks.
        /// </summary>
        private static IAxis GetDummyLogarithmicAxis(double min, double max, double pixLength)
        {
            LogarithmicAxis res = new LogarithmicAxis();
            res.SetAxisData(min, max, pixLength);

            return res;
        }

        // Need this to approximate the width of the graph bar using frequencies, since the
        // axes are logarithmic. It is an approximation because this logAxis may not be the
        // same as the real one in the graph, but it doesn't matter. We are using it with the
        // sole purpose of calculating widths of the bars, so they match.
        private IAxis DummyLogarithmicAxis = GetDummyLogarithmicAxis(100, 10000, 300);
        #endregion

        /// <summary>
        /// Enclosing graph, set on first load. CreateConnectingLine hands it to its converters and
        /// uses it as a binding source, so it must be set before AddRealTimeLines runs.
        /// </summary>
        private GraphControl _graphControl;

        /// <summary>
        /// Channels of the instrument for the view model's side, read on first load. Their Index
        /// values serve both as array positions and as converter parameters, so each Index is
        /// expected to match that channel's place in this array.
        /// </summary>
        private IRealTimeDataChannel[] _rtdChannels;

        /// <summary>
        /// Gets or sets a value which determines whether this instance lives on the report.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if the instance lives on report, <see langword="false" /> if it lives on the fitting screen.
        /// </value>
        public bool OnReport
        {
            get { return (bool)GetValue(OnReportProperty); }
            set { SetValue(OnReportProperty, value); }
        }
        /// <summary>
        /// Register <see cref="OnReport"/> as a dependency property.
        /// </summary>
        public static readonly DependencyProperty OnReportProperty =
            DependencyProperty.Register("OnReport", typeof(bool), typeof(RealTimeElements), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Together with removing the Loaded handler at the end of the handler, this guard makes
        /// the setup run only once, even if the panel is unloaded and loaded again.
        /// </summary>
        private bool _firstTime = true;

        #endregion

        #region Events

        private void RealTimeElements_Loaded(object sender, RoutedEventArgs e)
        {
            // A second pass must not run, because it would add a second copy of every bar, line
            // and marker.
            if (!_firstTime) return;
            _firstTime = false;

            // Found before any element is built because CreateConnectingLine binds to this
            // control. Without a GraphControl ancestor the value is null and is passed on as null.
            _graphControl = this.FindLogicalAncestorByType<GraphControl>();

            // Initial setup on first load,
            //  (and hopefully that the datacontext will be valid :-p)
            FittingGraphViewModel fittingGraphVM = DataContext as FittingGraphViewModel;
            // With any other DataContext, including null, no channels are read and no elements are
            // added, so _rtdChannels stays null.
            if (fittingGraphVM != null)
            {
                // Indexes the instruments by the view model's Side and turns the channel sequence
                // into an array, so the later loops all see the same fixed list.
                _rtdChannels = fittingGraphVM.ViewModelContext.Instruments[fittingGraphVM.Side].VirtualHearingAid.
                    ChannelConfiguration.RealTimeDataChannels.ToArray();

                // In the designer the channels are still read, but no overlay elements are
                // created.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // This order sets the order of the children: all bars first, then lines and
                    // markers, then max-level marks.
                    AddRealTimeBars();
                    AddRealTimeLines();
                    AddRealTimeMaxLevelIndicators();
                }
            }

            // Removing with a new delegate instance still detaches the handler, because delegates
            // compare equal when their target and method match.
            Loaded -= new RoutedEventHandler(this.RealTimeElements_Loaded);
        }

        /// <summary>
        /// For each channel, adds an output line and an input line to the next channel (every
        /// channel except the last), plus an output and an input point marker at the channel's
        /// display centre frequency. With four channels that gives 3 + 3 lines and 4 + 4 markers,
        /// 14 children in all.
        /// </summary>
        private void AddRealTimeLines()
        {
            // One converter instance of each kind is shared by all markers. Each binding tells it
            // which channel to use through ConverterParameter.
            RealTimeDataToOutputConverter outputConverter = new RealTimeDataToOutputConverter();
            RealTimeDataToInputConverter actualInputConverter = new RealTimeDataToInputConverter();

            // A single variable is reused for every binding in the loop: colour and Y as well as
            // visibility.
            Binding visibilityBinding = null;
            string lineColorBindingString = _realTimeViewModelBindingName + ".GainBrushLine";
            string lineColorInputBindingString = _realTimeViewModelBindingName + ".InputBrushLine";
            string lineVisibleInputBindingString = _realTimeViewModelBindingName + ".InputLinesVisible";
            string lineVisibleOutputBindingString = _realTimeViewModelBindingName + ".OutputLinesVisible";

            // The lines
            foreach (IRealTimeDataChannel rtdChannel in _rtdChannels)
            {
                // Only channels with a successor get lines, and the successor is taken at Index +
                // 1. For five channels, indexes 0 to 3 each draw lines to indexes 1 to 4, and
                // index 4 draws only markers.
                if (rtdChannel.Index < _rtdChannels.Length - 1)
                {
                    IRealTimeDataChannel nextBand = _rtdChannels[rtdChannel.Index + 1];
                    // Output line
                    Line line;
                    line = CreateConnectingLine(rtdChannel, nextBand, RealTimeDataType.Output);

                    // The line's visibility follows the next band's flag, not this band's. A line
                    // that ends in a flagged band therefore uses the frequency-translation-aware
                    // binding, like that band's own markers.
                    if (nextBand.IgnoredDuringFrequencyLowering)
                    {
                        line.SetBinding(Line.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(lineVisibleOutputBindingString));
                    }
                    else
                    {
                        visibilityBinding = new Binding(lineVisibleOutputBindingString);
                        visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                        line.SetBinding(Line.VisibilityProperty, visibilityBinding);
                    }

                    this.Children.Add(line);

                    // Input line
                    line = CreateConnectingLine(rtdChannel, nextBand, RealTimeDataType.Input);

                    if (nextBand.IgnoredDuringFrequencyLowering)
                    {
                        line.SetBinding(Line.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(lineVisibleInputBindingString));
                    }
                    else
                    {
                        visibilityBinding = new Binding(lineVisibleInputBindingString);
                        visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                        line.SetBinding(Line.VisibilityProperty, visibilityBinding);
                    }

                    this.Children.Add(line);
                }

                // Point Marker
                Ellipse marker = new Ellipse() { Width = 7, Height = 7, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false };
                // Markers are placed through the graph's X attached property using
                // DisplayCenterFrequency directly; their Y comes from a binding further down.
                GraphControl.SetX(marker, rtdChannel.DisplayCenterFrequency);
                GraphControl.SetPanelZOrder(marker, RT_ZIndex);

                // only keep one copy of the legend item, because we can hide
                // many lines within a frequency band
                if (rtdChannel.Index == 0)
                {
                    // This legend entry shares its text and sort order 232 with the output bar's
                    // legend in AddRealTimeBars.
                    LegendHelper.SetLegendText(marker, UITranslator.GetString(ProFitStringKeys.Resp_Hardware_HA_Legend_Input_lo_Gain));
                    LegendHelper.SetLegendSortOrder(marker, 232);
                }

                visibilityBinding = new Binding(lineColorBindingString);
                // The fill comes from the same GainBrushLine path that output connecting lines use
                // for their Stroke, so markers and lines change colour together.
                marker.SetBinding(Ellipse.FillProperty, visibilityBinding);

                // Here the converter parameter is the channel object itself, whereas
                // AddRealTimeBars passes rtdChannel.Index to a converter of the same type.
                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = outputConverter, ConverterParameter = rtdChannel, Mode = BindingMode.OneWay };
                marker.SetBinding(GraphControl.YProperty, visibilityBinding);

                // The marker uses its own channel's flag, while the output line above used the
                // next channel's flag.
                if (rtdChannel.IgnoredDuringFrequencyLowering)
                {
                    marker.SetBinding(Ellipse.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(lineVisibleOutputBindingString));
                }
                else
                {
                    visibilityBinding = new Binding(lineVisibleOutputBindingString);
                    visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                    marker.SetBinding(Ellipse.VisibilityProperty, visibilityBinding);
                }

                this.Children.Add(marker);

                // Input version
                marker = new Ellipse() { Fill = new SolidColorBrush(Colors.Blue), Width = 7, Height = 7, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false };
                GraphControl.SetX(marker, rtdChannel.DisplayCenterFrequency);
                GraphControl.SetPanelZOrder(marker, RT_ZIndex);

                // only keep one copy of the legend item, because we can hide
                // many lines within a frequency band
                if (rtdChannel.Index == 0)
                {
                    // Same legend text and sort order 230 as the input bar's legend in
                    // AddRealTimeBars.
                    LegendHelper.SetLegendText(marker, UITranslator.GetString(ProFitStringKeys.Resp_Hardware_HA_Legend_Actual_Input));
                    LegendHelper.SetLegendSortOrder(marker, 230);
                }

                // This binding replaces the blue Fill set in the initializer, so the colour comes
                // from InputBrushLine.
                visibilityBinding = new Binding(lineColorInputBindingString);
                marker.SetBinding(Ellipse.FillProperty, visibilityBinding);

                // The input marker's Y reads the same data frame through the input converter,
                // again with the channel object as parameter.
                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = actualInputConverter, ConverterParameter = rtdChannel, Mode = BindingMode.OneWay };
                marker.SetBinding(GraphControl.YProperty, visibilityBinding);

                if (rtdChannel.IgnoredDuringFrequencyLowering)
                {
                    marker.SetBinding(Ellipse.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(lineVisibleInputBindingString));
                }
                else
                {
                    visibilityBinding = new Binding(lineVisibleInputBindingString);
                    visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                    marker.SetBinding(Ellipse.VisibilityProperty, visibilityBinding);
                }

                this.Children.Add(marker);
            }
        }

        /// <summary>
        /// Builds one line from band to nextBand in the series chosen by type. Unlike the markers,
        /// the line's X1, Y1, X2 and Y2 are each computed by a converter that is given the graph
        /// control, not placed through GraphControl X/Y properties.
        /// </summary>
        private Line CreateConnectingLine(IRealTimeDataChannel band, IRealTimeDataChannel nextBand, RealTimeDataType type)
        {
            string lineColorBindingString = _realTimeViewModelBindingName + ".GainBrushLine";
            string lineColorInputBindingString = _realTimeViewModelBindingName + ".InputBrushLine";
            // Property on the graph control that acts only as a trigger. Each coordinate
            // multi-binding includes it, so the coordinates are recomputed whenever that property
            // on _graphControl reports a change.
            string archrComplText = "ArrangeCompletedBindingObject";

            Line line = new Line() { StrokeThickness = 3 };
            line.IsHitTestVisible = false;

            // Line Color
            Binding bind = new Binding(type == RealTimeDataType.Input ? lineColorInputBindingString : lineColorBindingString);
            // Input lines take InputBrushLine; every other type takes GainBrushLine.
            line.SetBinding(Line.StrokeProperty, bind);

            // X1
            GraphControlToPixelXConverter gctpXConv = new GraphControlToPixelXConverter() { X = band.DisplayCenterFrequency, GraphControl = _graphControl };
            // X1 depends only on the fixed frequency held by the converter and on the graph
            // trigger, not on the data frame.
            MultiBinding x1MBind = new MultiBinding() { Converter = gctpXConv };
            x1MBind.Bindings.Add(new Binding(archrComplText) { Source = _graphControl });
            line.SetBinding(Line.X1Property, x1MBind);

            // Y1
            RealTimeDataToPixelYConverter gdvtpYConv = new RealTimeDataToPixelYConverter() { Index = band.Index, GraphControl = _graphControl, RealTimeDataType = type };
            // Y1 is recomputed when either the data frame or the graph trigger changes. The
            // converter gets band.Index and the series type as properties rather than through
            // ConverterParameter.
            MultiBinding y1MBind = new MultiBinding() { Converter = gdvtpYConv };
            y1MBind.Bindings.Add(new Binding(_realTimeDataFrameBindingName) { Mode = BindingMode.OneWay });
            y1MBind.Bindings.Add(new Binding(archrComplText) { Source = _graphControl });
            line.SetBinding(Line.Y1Property, y1MBind);

            // X2, connecting to "nextBand"
            gctpXConv = new GraphControlToPixelXConverter() { X = nextBand.DisplayCenterFrequency, GraphControl = _graphControl };
            // Reassigning the variables for the second end point leaves the first MultiBinding,
            // already attached to X1, unaffected.
            x1MBind = new MultiBinding() { Converter = gctpXConv };
            x1MBind.Bindings.Add(new Binding(archrComplText) { Source = _graphControl });
            line.SetBinding(Line.X2Property, x1MBind);

            // Y2
            gdvtpYConv = new RealTimeDataToPixelYConverter() { Index = nextBand.Index, GraphControl = _graphControl, RealTimeDataType = type };
            y1MBind = new MultiBinding() { Converter = gdvtpYConv };
            y1MBind.Bindings.Add(new Binding(_realTimeDataFrameBindingName) { Mode = BindingMode.OneWay });
            y1MBind.Bindings.Add(new Binding(archrComplText) { Source = _graphControl });
            line.SetBinding(Line.Y2Property, y1MBind);

            GraphControl.SetPanelZOrder(line, RT_ZIndex);

            return line;
        }

        /// <summary>
        /// For each channel, adds four rectangles in this order: gain, actual input, output and
        /// attenuation. All four share X, width and Z-order but differ in fill, in the converters
        /// behind Y and height, and in which visibility flag they follow. Three channels therefore
        /// add twelve children.
        /// </summary>
        private void AddRealTimeBars()
        {
            // Each converter instance is shared by all bars and told the channel through
            // ConverterParameter = rtdChannel.Index.
            RealTimeDataToOutputConverter outputConverter = new RealTimeDataToOutputConverter();
            RealTimeDataToGainConverter gainConverter = new RealTimeDataToGainConverter();
            RealTimeDataToInputConverter actualInputConverter = new RealTimeDataToInputConverter();
            RealTimeDataToAttenuationConverter attenuationConverter = new RealTimeDataToAttenuationConverter();
            string gainBarColorBindingString = _realTimeViewModelBindingName + ".GainBrushBar";
            string gainBarVisibilityBindingString = _realTimeViewModelBindingName + ".GainBarsVisible";
            string inputBarColorBindingString = _realTimeViewModelBindingName + ".InputBrushBar";
            string inputBarVisibilityBindingString = _realTimeViewModelBindingName + ".InputBarsVisible";
            string attenBarColorBindingString = _realTimeViewModelBindingName + ".AttenuationBrushBar";
            string outputBarVisibilityBindingString = _realTimeViewModelBindingName + ".OutputBarsVisible";

            // The bars
            Rectangle bar;
            foreach (IRealTimeDataChannel rtdChannel in _rtdChannels)
            {
                Binding visibilityBinding;

                // the gain part
                bar = new Rectangle() { HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };
                double xCenter = rtdChannel.DisplayCenterFrequency;
                GraphControl.SetX(bar, xCenter);
                // The band span HighFrequency minus LowFrequency is added to the centre. For
                // example, a centre of 1000 with a band from 750 to 1250 gives 1500.
                double outerUpperBoundFreqWidth = (xCenter + (rtdChannel.HighFrequency - rtdChannel.LowFrequency));
                // That upper point is converted to pixels on the dummy axis (100 to 10000 over 300
                // pixels), 2 pixels are taken off, the result is converted back to a frequency,
                // and the centre is subtracted. For the example this is FromPix(ToPix(1500) - 2) -
                // 1000. The 2 pixels are measured on the dummy axis, not on the graph's real one.
                double widthAsFreq = DummyLogarithmicAxis.FromPix(DummyLogarithmicAxis.ToPix(outerUpperBoundFreqWidth) - 2) - xCenter;
                // The width is set as a frequency span, computed once and reused for the other
                // three bars of this channel.
                GraphControl.SetWidth(bar, widthAsFreq);
                GraphControl.SetPanelZOrder(bar, RT_ZIndex);

                // only keep one copy of the legend item, because we can hide
                // many bars within a frequency band
                if (rtdChannel.Index == 0)
                {
                    LegendHelper.SetLegendText(bar, UITranslator.GetString(ProFitStringKeys.Resp_Hardware_HA_Gain_legend_text));
                    LegendHelper.SetLegendSortOrder(bar, 231);
                }

                visibilityBinding = new Binding(gainBarColorBindingString);
                bar.SetBinding(Rectangle.FillProperty, visibilityBinding);

                // The gain bar takes its Y from the output converter and its height from the gain
                // converter.
                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = outputConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.YProperty, visibilityBinding);

                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = gainConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.HeightProperty, visibilityBinding);

                // Disable high frequency bands if frequency translation is disabled
                if (rtdChannel.IgnoredDuringFrequencyLowering)
                {
                    bar.SetBinding(Rectangle.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(gainBarVisibilityBindingString));
                }
                else
                {
                    // Unflagged channels depend only on GainBarsVisible, converted by the resource
                    // that FindResource looks up on each call.
                    visibilityBinding = new Binding(gainBarVisibilityBindingString);
                    visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                    bar.SetBinding(Rectangle.VisibilityProperty, visibilityBinding);
                }

                this.Children.Add(bar);

                // the actual Input part
                bar = new Rectangle() { HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };
                GraphControl.SetX(bar, xCenter);
                GraphControl.SetWidth(bar, widthAsFreq);
                GraphControl.SetPanelZOrder(bar, RT_ZIndex);

                // only keep one copy of the legend item, because we can hide
                // many bars within a frequency band
                if (rtdChannel.Index == 0)
                {
                    LegendHelper.SetLegendText(bar, UITranslator.GetString(ProFitStringKeys.Resp_Hardware_HA_Legend_Actual_Input));
                    // Bar and marker of the same series share one legend label and sort order,
                    // here 230 with the input marker.
                    LegendHelper.SetLegendSortOrder(bar, 230);
                }

                visibilityBinding = new Binding(inputBarColorBindingString);
                bar.SetBinding(Rectangle.FillProperty, visibilityBinding);

                // Both Y and height of the input bar come from the input converter, through
                // identical bindings created separately for each property.
                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = actualInputConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.YProperty, visibilityBinding);

                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = actualInputConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.HeightProperty, visibilityBinding);

                // Disable high frequency bands if frequency translation is disabled
                if (rtdChannel.IgnoredDuringFrequencyLowering)
                {
                    bar.SetBinding(Rectangle.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(inputBarVisibilityBindingString));
                }
                else
                {
                    visibilityBinding = new Binding(inputBarVisibilityBindingString);
                    visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                    bar.SetBinding(Rectangle.VisibilityProperty, visibilityBinding);
                }

                this.Children.Add(bar);

                // the Output part
                bar = new Rectangle() { HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };
                GraphControl.SetX(bar, xCenter);
                GraphControl.SetWidth(bar, widthAsFreq);
                GraphControl.SetPanelZOrder(bar, RT_ZIndex);

                // only keep one copy of the legend item, because we can hide
                // many bars within a frequency band
                if (rtdChannel.Index == 0)
                {
                    LegendHelper.SetLegendText(bar, UITranslator.GetString(ProFitStringKeys.Resp_Hardware_HA_Legend_Input_lo_Gain));
                    LegendHelper.SetLegendSortOrder(bar, 232);
                }

                // The output bar uses the gain bar brush, so gain and output bars always share a
                // colour.
                visibilityBinding = new Binding(gainBarColorBindingString);
                bar.SetBinding(Rectangle.FillProperty, visibilityBinding);

                // Y and height both come from the output converter.
                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = outputConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.YProperty, visibilityBinding);

                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = outputConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.HeightProperty, visibilityBinding);

                // Disable high frequency bands if frequency translation is disabled
                if (rtdChannel.IgnoredDuringFrequencyLowering)
                {
                    bar.SetBinding(Rectangle.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(outputBarVisibilityBindingString));
                }
                else
                {
                    // Output bars follow OutputBarsVisible, not the gain flag.
                    visibilityBinding = new Binding(outputBarVisibilityBindingString);
                    visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                    bar.SetBinding(Rectangle.VisibilityProperty, visibilityBinding);
                }

                this.Children.Add(bar);

                // the Attenuation part
                bar = new Rectangle() { HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };
                GraphControl.SetX(bar, xCenter);
                GraphControl.SetWidth(bar, widthAsFreq);
                GraphControl.SetPanelZOrder(bar, RT_ZIndex);

                // only keep one copy of the legend item, because we can hide
                // many bars within a frequency band
                if (rtdChannel.Index == 0)
                {
                    LegendHelper.SetLegendText(bar, UITranslator.GetString(ProFitStringKeys.Resp_Hardware_HA_Attenuation_Legend_text));
                    LegendHelper.SetLegendSortOrder(bar, 233);
                }

                // The fill comes from AttenuationBrushBar, but Y comes from the input converter
                // and height from the attenuation converter.
                visibilityBinding = new Binding(attenBarColorBindingString);
                bar.SetBinding(Rectangle.FillProperty, visibilityBinding);

                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = actualInputConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.YProperty, visibilityBinding);

                visibilityBinding = new Binding(_realTimeDataFrameBindingName) { Converter = attenuationConverter, ConverterParameter = rtdChannel.Index, Mode = BindingMode.OneWay };
                bar.SetBinding(GraphControl.HeightProperty, visibilityBinding);

                // Disable high frequency bands if frequency translation is disabled
                if (rtdChannel.IgnoredDuringFrequencyLowering)
                {
                    // The attenuation bar has no flag of its own. It follows GainBarsVisible, the
                    // same path as the gain bar, so the two show and hide together.
                    bar.SetBinding(Rectangle.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(gainBarVisibilityBindingString));
                }
                else
                {
                    visibilityBinding = new Binding(gainBarVisibilityBindingString);
                    visibilityBinding.Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName);
                    bar.SetBinding(Rectangle.VisibilityProperty, visibilityBinding);
                }

                this.Children.Add(bar);
            }
        }

        /// <summary>
        /// Creates a MultiBinding to control visibility of high frequency bands.
        /// </summary>
        /// <remarks>
        /// High frequency bands have visibility that is determined both by its property and the state of frequency translation.
        /// When frequency translation is disable, high frequency bands are not visible, regardless of the value of the property.
        /// </remarks>
        /// <param name="propertyPath">The property path to the visibility property for a high-frequency band.</param>
        private MultiBinding CreateHighFrequencyBandVisibilityBinding(string propertyPath)
        {
            // This is a relative path on the element's DataContext, not under RealTimeData, so the
            // DataContext itself must expose FrequencyTranslationCurves for the binding to
            // resolve.
            string isFrequencyTranslationEnabledBindingPath = "FrequencyTranslationCurves.IsFrequencyTranslationEnabled";

            // Both bindings resolve against the same DataContext. A new converter instance is
            // created on each call, so elements share no converter state through it.
            MultiBinding visibilityMultiBinding = new MultiBinding()
            {
                Converter = new VisibleAndNotFTConverter(),
                Bindings = { new Binding(propertyPath), new Binding(isFrequencyTranslationEnabledBindingPath) }
            };

            return visibilityMultiBinding;
        }

        /// <summary>
        /// For each channel, adds one thin rectangle whose Y and opacity come from two
        /// multi-bindings over the data frame and the whole RealTimeData object.
        /// </summary>
        private void AddRealTimeMaxLevelIndicators()
        {
            string maxBarColorBindingString = _realTimeViewModelBindingName + ".MaxMarkBrush";
            string maxVisibilityBindingString = _realTimeViewModelBindingName + ".MaxLevelIndicatorsVisible";
            // The max color bars
            foreach (IRealTimeDataChannel rtdChannel in _rtdChannels)
            {
                // Height 2 is set directly on the Rectangle, whereas the width is set through
                // GraphControl.SetWidth as a frequency span, like the bars.
                Rectangle maxBar = new Rectangle() { Height = 2, HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };
                Binding visibilityBinding;
                double xCenter = rtdChannel.DisplayCenterFrequency;
                GraphControl.SetX(maxBar, xCenter);
                double outerUpperBoundFreqWidth = (xCenter + (rtdChannel.HighFrequency - rtdChannel.LowFrequency));
                // This is the same width calculation as in AddRealTimeBars; the two must change
                // together or the marks will no longer match the bars' width.
                double widthAsFreq = DummyLogarithmicAxis.FromPix(DummyLogarithmicAxis.ToPix(outerUpperBoundFreqWidth) - 2) - xCenter;
                GraphControl.SetWidth(maxBar, widthAsFreq);
                GraphControl.SetPanelZOrder(maxBar, RT_ZIndex);

                visibilityBinding = new Binding(maxBarColorBindingString);
                maxBar.SetBinding(Rectangle.FillProperty, visibilityBinding);

                // The result of our RealTimeDataToMaxOutputWithFadeDownConverter and RealTimeDataToMaxOutputWithFadeOutOpacityConverter converters
                RealTimeDataToMaxOutputWithFadeDownConverter fadeDownConverter = new RealTimeDataToMaxOutputWithFadeDownConverter();
                // A new fade-down converter is created per channel. It serves both as the Y
                // converter and as the argument of the opacity converter below, so each channel's
                // opacity converter is paired with that channel's Y converter instance.
                MultiBinding maxBarBind = new MultiBinding()
                {
                    Converter = fadeDownConverter,
                    ConverterParameter = rtdChannel.Index
                };
                maxBarBind.Bindings.Add(new Binding(_realTimeDataFrameBindingName) { Mode = BindingMode.OneWay });
                // The RealTimeData object itself is bound as the second value, so the converter
                // receives that whole object as well as the current frame.
                maxBarBind.Bindings.Add(new Binding(_realTimeViewModelBindingName));
                maxBar.SetBinding(GraphControl.YProperty, maxBarBind);

                // Same two inputs as the Y binding, again with the channel index as parameter.
                maxBarBind = new MultiBinding()
                {
                    Converter = new RealTimeDataToMaxOutputWithFadeOutOpacityConverter(fadeDownConverter),
                    ConverterParameter = rtdChannel.Index
                };
                maxBarBind.Bindings.Add(new Binding(_realTimeDataFrameBindingName) { Mode = BindingMode.OneWay });
                maxBarBind.Bindings.Add(new Binding(_realTimeViewModelBindingName));
                maxBar.SetBinding(Rectangle.OpacityProperty, maxBarBind);

                // Disable visibility of high frequency lines when frequency translation is disabled
                if (rtdChannel.IgnoredDuringFrequencyLowering)
                {
                    // Flagged channels follow MaxLevelIndicatorsVisible together with the
                    // frequency translation state.
                    maxBar.SetBinding(Rectangle.VisibilityProperty, CreateHighFrequencyBandVisibilityBinding(maxVisibilityBindingString));
                }
                else
                {
                    visibilityBinding = new Binding(maxVisibilityBindingString)
                    {
                        Converter = (IValueConverter)this.FindResource(_visibleIfTrueConverterName)
                    };

                    maxBar.SetBinding(Rectangle.VisibilityProperty, visibilityBinding);
                }

                // These are added after all bars, lines and markers, so they end up as the last
                // children of the panel.
                this.Children.Add(maxBar);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Casts the sender's DataContext to RealTimeCaptureCompositeData and this panel's
        /// DataContext to FittingGraphViewModel. Either cast throws InvalidCastException for
        /// another type, and a null sender DataContext makes the FireMouseHoverEvent call throw
        /// NullReferenceException. The captured data is passed as its own sender, along with the
        /// view model's Side.
        /// </summary>
        private void OnMouseEnterCapturedElement(object sender, MouseEventArgs e)
        {
            RealTimeCaptureCompositeData curData = (RealTimeCaptureCompositeData)((FrameworkElement)sender).DataContext;
            curData.FireMouseHoverEvent(curData, new GraphicMouseEventArgs(((FittingGraphViewModel)this.DataContext).Side));
        }
        #endregion
    }
}
