/*
 * Draws a filled, bordered rectangle in which each of the four corners can be rounded or left
 * square, inside a bounding rectangle reduced by margins. DrawBorderAndFillControl covers a whole
 * control with a fixed radius and passes everything on to DrawAndFillRoundedRectangle. That method
 * builds one GraphicsPath clockwise: top edge, right edge, bottom edge, left edge, with an arc or
 * two short lines at each corner. It then fills the path and strokes it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ProFit.Application.Main
{
    public class CommonDrawingFunctions
    {
        #region Public Methods

        /// <summary>
        /// Covers the control's full client area starting at 0,0 with a fixed curve radius of 15.
        /// The margins are reordered because the Padding constructor takes left, top, right,
        /// bottom.
        /// </summary>
        public static void DrawBorderAndFillControl( Control control, Graphics graphics,
                                                     Brush backgroundBrush, Pen borderPen,
                                                     int topMargin, int bottomMargin,
                                                     int leftMargin, int rightMargin,
                                                     bool roundUpperLeftCorner,
                                                     bool roundUpperRightCorner,
                                                     bool roundLowerRightCorner,
                                                     bool roundLowerLeftCorner )
        {
            DrawAndFillRoundedRectangle( new Rectangle( 0, 0, control.Width, control.Height ),
                                         graphics, backgroundBrush, borderPen,
                                         new Padding( leftMargin, topMargin, rightMargin, bottomMargin ), 15,
                                         roundUpperLeftCorner, roundUpperRightCorner,
                                         roundLowerRightCorner, roundLowerLeftCorner );
        }

        public static void DrawAndFillRoundedRectangle( Rectangle              rectangle, Graphics graphics,
                                                        Brush                  backgroundBrush, Pen borderPen,
                                                        Padding                margin, int curveRadius,
                                                        bool roundUpperLeftCorner,
                                                        bool roundUpperRightCorner,
                                                        bool roundLowerRightCorner,
                                                        bool roundLowerLeftCorner )
        {
            using( var roundedRectPath = new GraphicsPath() )
            {
                // The smoothing mode is set on the caller's Graphics and is not restored, so it
                // stays antialiased after this call returns.
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // Each corner arc is drawn inside a square whose side is twice the radius. With
                // the radius of 15 this square is 30 by 30.
                int curveDiameter = curveRadius * 2;

                int yOrigin = rectangle.Y + margin.Top;

                // The pen width (rounded to an int) is subtracted from the right and bottom edges
                // so the stroke stays inside the bounds. For example, a 200x100 control with zero
                // margins and a 1-pixel pen gives leftEdge 0, yOrigin 0, rightEdge 199 and
                // bottomEdge 99.
                int rightEdge = ( rectangle.X + rectangle.Width ) - margin.Right -
                                System.Convert.ToInt32( borderPen.Width );

                int bottomEdge = ( rectangle.Y + rectangle.Height ) - margin.Bottom -
                                 System.Convert.ToInt32( borderPen.Width );

                int leftEdge = rectangle.X + margin.Left;

                if( roundUpperLeftCorner )
                {
                    var cornerRect = new Rectangle( leftEdge, yOrigin, curveDiameter, curveDiameter );
                
                    // GDI+ angles run clockwise from the positive x axis. Starting at 180 and
                    // sweeping 90 goes from the left side of the corner square up to its top.
                    roundedRectPath.AddArc( cornerRect, 180f, 90f );
                }
                else
                {
                    roundedRectPath.AddLine( leftEdge, margin.Top + curveRadius, leftEdge, margin.Top );
                    roundedRectPath.AddLine( leftEdge, yOrigin, leftEdge + curveRadius, yOrigin );                        
                }

                // GraphicsPath joins each new segment to the end of the previous one, so the arcs
                // and lines form one continuous outline.
                roundedRectPath.AddLine( leftEdge + curveRadius, yOrigin, rightEdge - curveRadius, yOrigin );

                if( roundUpperRightCorner )
                {
                    var cornerRect = new Rectangle( rightEdge - curveDiameter, yOrigin,
                                                    curveDiameter, curveDiameter );
                
                    // Sweeping from 270 to 360 goes from the top of the corner square to its right
                    // side.
                    roundedRectPath.AddArc( cornerRect, 270f, 90f );
                }
                else
                {
                    roundedRectPath.AddLine( rightEdge - curveDiameter, yOrigin, rightEdge, yOrigin ); 
                    roundedRectPath.AddLine( rightEdge, yOrigin, rightEdge, yOrigin + curveRadius);                        
                }

                roundedRectPath.AddLine( rightEdge, yOrigin + curveRadius, rightEdge, bottomEdge - curveRadius );

                if( roundLowerRightCorner )
                {
                    var cornerRect = new Rectangle( rightEdge - curveDiameter, bottomEdge - curveDiameter,
                                                    curveDiameter, curveDiameter );
                
                    // Sweeping from 0 to 90 goes from the right side of the corner square down to
                    // its bottom.
                    roundedRectPath.AddArc( cornerRect, 0f, 90f );
                }
                else
                {
                    roundedRectPath.AddLine( rightEdge, bottomEdge - curveRadius, rightEdge, bottomEdge );
                    roundedRectPath.AddLine( rightEdge, bottomEdge, rightEdge - curveRadius, bottomEdge );
                }


                roundedRectPath.AddLine( rightEdge - curveRadius, bottomEdge, leftEdge + curveRadius, bottomEdge );

                if( roundLowerLeftCorner )
                {
                    var cornerRect = new Rectangle( leftEdge, bottomEdge - curveDiameter,
                                                    curveDiameter, curveDiameter );
                
                    // Sweeping from 90 to 180 goes from the bottom of the corner square back to
                    // its left side.
                    roundedRectPath.AddArc( cornerRect, 90f, 90f );
                }
                else
                {
                    roundedRectPath.AddLine( leftEdge + curveRadius, bottomEdge, leftEdge, bottomEdge );
                    roundedRectPath.AddLine( leftEdge, bottomEdge, leftEdge, bottomEdge - curveRadius );                        
                }

                // This segment ends at leftEdge, yOrigin + radius. That is where the upper-left
                // arc starts, so the stroked outline has no gap even though the figure is never
                // explicitly closed.
                roundedRectPath.AddLine( leftEdge, bottomEdge - curveRadius, leftEdge, yOrigin + curveRadius );

                // The fill is done before the border so that the border is drawn on top. Passing a
                // null brush or a null pen skips that step.
                if( null != backgroundBrush )
                {
                    graphics.FillPath( backgroundBrush, roundedRectPath );
                }
            
                if( null != borderPen )
                {
                    graphics.DrawPath( borderPen, roundedRectPath );
                }
            }
        }
        #endregion
    }
}
