using System;
using System.Drawing;
using System.Collections.Generic;
using Zenrovio.Graphing.GraphControl;
using Region = Zenrovio.Graphing.GraphControl.Region;

namespace ProFit.Application.Main
{
    /// <summary>
    /// This class encapsulates the drawing of the graphical part of a rectantgular legend representing the given Curve.
    /// It as well encapsulates the layout of the text part of a legend graphic.
    /// </summary>
    public class LegendGraphicsHelper
    {
        private Curve _Curve = null;
        private Region _Region = null;
        private Font _Font = new Font("Arial", 8.0f);
        private Color _LegendTextColor = Color.Black;

        public LegendGraphicsHelper(Curve curve)
        {
            _Curve = curve;
        }

        public LegendGraphicsHelper(Region region)
        {
            _Region = region;
        }

        /// <summary>
        /// This method helps you draw a legend graphic that contains the symbol, text or color that represents a given curve.
        /// It does not draw subcurves that may be attached to the curve.  If a curve is visible but has subcurves that are visble,
        /// This will only draw the line in the legend, but not the subcurves.
        /// </summary>
        /// <param name="g">The Graphics interface to draw with.</param>
        /// <param name="bounds">A rectangle that defines the legend area.</param>
        public void DrawLegendGraphicWithText(Graphics g, Rectangle bounds)
        {
            if (_Curve != null)
            {
                // The text is measured first so the text rectangle below is exactly as wide as the
                // string. The +1 covers the fraction lost when the width is cast to Int32.
                SizeF szText = g.MeasureString(_Curve.LegendText, Font);
                // The curve graphic gets a fixed 30 px slot and the text starts 35 px in, leaving
                // a 5 px gap. For example, with bounds.X = 10 the line runs from 10 to 40 and the
                // text starts at 45.
                DrawLegendGraphicForCurve(g, new Rectangle(bounds.X, bounds.Y, 30, bounds.Height), _Curve);
                DrawLegendTextForCurve(g, new Rectangle(bounds.X + 35, bounds.Y, (Int32)szText.Width + 1, bounds.Height), _Curve);
            }
            else if (_Region != null)
            {
                // A region has no text part, so its colour fills the whole bounds.
                DrawLegendGraphicForRegion(g, bounds, _Region);
            }
        }

        public void DrawLegendGraphic(Graphics g, Rectangle bounds)
        {
            if (_Curve != null)
            {
                DrawLegendGraphicForCurve(g, bounds, _Curve);
            }
            else if (_Region != null)
            {
                DrawLegendGraphicForRegion(g, bounds, _Region);
            }
        }


        /// <summary>
        /// The line runs across the vertical middle of the bounds. Only the first visible symbol is
        /// drawn, at the centre, and the break stops after that one.
        /// </summary>
        private void DrawLegendGraphicForCurve(Graphics g, Rectangle bounds, Curve curve)
        {
            //Draw Line
            curve.CurveStyle.Draw(g, new PointF[] { 
                new PointF(bounds.Left, bounds.Top + bounds.Height / 2),
                    new PointF(bounds.Right, bounds.Top + bounds.Height / 2)
            });

            //Draw Symbol
            if (curve.Symbols.Visible)
            {
                foreach (Symbol symbol in curve.Symbols)
                {
                    if (symbol.Visible)
                    {
                        symbol.SymbolStyle.Draw(g, new PointF(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Only derived classes can read the font. Outside callers can only set it.
        /// </summary>
        public Font Font
        {
            protected get { return _Font; }
            set { _Font = value; }
        }

        public Color LegendTextColor
        {
            protected get { return _LegendTextColor; }
            set { _LegendTextColor = value; }
        }
        /// <summary>
        /// The cache is static and shared by all instances, with one brush per distinct colour.
        /// Callers must not dispose a brush they get from it, because other instances still use it.
        /// </summary>
        private static Dictionary<Color, SolidBrush> _SolidBrushCache = new Dictionary<Color, SolidBrush>(10);
        private static SolidBrush GetSolidBrush(Color color)
        {
            SolidBrush brush = null;
            if (!_SolidBrushCache.TryGetValue(color, out brush))
            {
                brush = new SolidBrush(color);
                _SolidBrushCache.Add(color, brush);
            }

            return brush;
        }

        private void DrawLegendTextForCurve(Graphics g, Rectangle bounds, Curve curve)
        {
            if (!String.IsNullOrEmpty(curve.LegendText))
            {
                SizeF szText = g.MeasureString(curve.LegendText, Font);
                // Centres the text vertically. For example, with Top = 0, Height = 20 and a text
                // height of 14, y = 10 - 7 = 3.
                g.DrawString(curve.LegendText, Font, GetSolidBrush(LegendTextColor), new PointF(bounds.Left, bounds.Top + bounds.Height / 2 - szText.Height / 2f));
            }
        }

        private void DrawLegendGraphicForRegion(Graphics g, Rectangle bounds, Region region)
        {
            // This brush is created per call and disposed here. It is not taken from the shared
            // cache.
            using (SolidBrush brush = new SolidBrush(region.RegionStyle.Color))
            {
                g.FillRectangle(brush, bounds);
            }
        }

    }
}
