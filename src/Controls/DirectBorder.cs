/*
 * Paints a WPF Border's rounded frame itself instead of relying on the base Border drawing.
 * OnRender reads the DirectOrientation placement and calls the drawing method for the opposite
 * side: Top and Custom go to DrawBottom, Bottom to DrawTop, Right to DrawLeft, Left to DrawRight,
 * and every other placement to DrawUndirected. In this class each side method simply calls
 * DrawUndirected, so every placement produces the same picture unless a subclass overrides a side
 * method. DrawUndirected sets Padding from the clamped BorderWidth and fills the background. It
 * then builds one path that traces an outer and an inner rounded outline, and draws it with
 * BorderBrush and the cached, frozen StrokePen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Point=System.Windows.Point;

namespace Prism.Setup.UX.Controls
{
    /// <summary>
    /// A border that supports internal, interactive borders.
    /// </summary>
    public class DirectBorder : Border
    {
        /// <summary>
        /// Kinds of border held by BorderType; since that property is registered without metadata,
        /// its default is the first member, Interactive.
        /// </summary>
        public enum BorderTypes
        {
            Interactive,
            Informative,
            Successive,
            Alertive
        }

        /// <summary>
        /// Thickness given to ShadowPen; at 0, strokes drawn with that pen have zero thickness.
        /// </summary>
        public const double ShadeWidth = 0;
        /// <summary>
        /// Thickness of StrokePen, the pen that outlines the outer edge of the path built in
        /// DrawUndirected.
        /// </summary>
        public const double StrokeWidth = 1;
        /// <summary>
        /// DefaultBorderWidth is the BorderWidth default, and MinBorderWidth is the floor
        /// DrawUndirected applies, so a BorderWidth of 1 is drawn as if it were 4.
        /// </summary>
        public const double DefaultBorderWidth = 4;
        public const double MinBorderWidth = 4;

        /// <summary>
        /// The default of Left makes OnRender call DrawRight unless a placement is set.
        /// </summary>
        public static readonly DependencyProperty DirectOrientationProperty = DependencyProperty.Register("DirectOrientation", typeof(PlacementMode), typeof(DirectBorder), new PropertyMetadata(PlacementMode.Left));
        public static readonly DependencyProperty BorderTypeProperty = DependencyProperty.Register("BorderType", typeof(BorderTypes), typeof(DirectBorder));
        public static readonly DependencyProperty DirectBrushProperty = DependencyProperty.Register("DirectBrush", typeof(Brush), typeof(DirectBorder));
        public static readonly DependencyProperty StrokeBrushProperty = DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(DirectBorder));
        public static readonly DependencyProperty ShadowBrushProperty = DependencyProperty.Register("ShadowBrush", typeof(Brush), typeof(DirectBorder));
        public static readonly DependencyProperty RatioProperty = DependencyProperty.Register("Ratio", typeof(double), typeof(DirectBorder), new PropertyMetadata(0.5));
        public static readonly DependencyProperty FixedFocusProperty = DependencyProperty.Register("FixedFocus", typeof(double), typeof(DirectBorder), new PropertyMetadata(-1d));
        /// <summary>
        /// The default of 4 equals MinBorderWidth; smaller values are raised to 4 when drawing,
        /// larger ones are used as given.
        /// </summary>
        public static readonly DependencyProperty BorderWidthProperty = DependencyProperty.Register("BorderWidth", typeof(double), typeof(DirectBorder), new PropertyMetadata(DefaultBorderWidth));

        /// <summary>
        /// Both pens are built on first use and then kept, so changing StrokeBrush or ShadowBrush
        /// after a pen exists does not rebuild it.
        /// </summary>
        private Pen _strokePen;
        private Pen _shadowPen;

        /// <summary>
        /// Returns null while StrokeBrush is null; the first read with a brush creates a pen of
        /// StrokeWidth and freezes it, which makes it read-only and lets rendering reuse it
        /// cheaply.
        /// </summary>
        public Pen StrokePen
        {
            get
            {
                if (_strokePen == null && StrokeBrush != null)
                {
                    _strokePen = new Pen(StrokeBrush, StrokeWidth);
                    _strokePen.Freeze();
                }
                return _strokePen;
            }
        }

        /// <summary>
        /// Same lazy pattern as StrokePen, using ShadowBrush and ShadeWidth; null until a shadow
        /// brush is set.
        /// </summary>
        public Pen ShadowPen
        {
            get
            {
                if (_shadowPen == null && ShadowBrush != null)
                {
                    _shadowPen = new Pen(ShadowBrush, ShadeWidth);
                    _shadowPen.Freeze();
                }
                return _shadowPen;
            }
        }

        public Brush DirectBrush
        {
            get { return (Brush)GetValue(DirectBrushProperty); }
            set { SetValue(DirectBrushProperty, value); }
        }

        public Brush StrokeBrush
        {
            get { return (Brush)GetValue(StrokeBrushProperty); }
            set { SetValue(StrokeBrushProperty, value); }
        }

        public Brush ShadowBrush
        {
            get { return (Brush)GetValue(ShadowBrushProperty); }
            set { SetValue(ShadowBrushProperty, value); }
        }

        public PlacementMode DirectOrientation
        {
            get { return (PlacementMode)GetValue(DirectOrientationProperty); }
            set { SetValue(DirectOrientationProperty, value); }
        }

        public BorderTypes BorderType
        {
            get { return (BorderTypes)GetValue(BorderTypeProperty); }
            set { SetValue(BorderTypeProperty, value); }
        }

        public double Ratio
        {
            get { return (double)GetValue(RatioProperty); }
            set { SetValue(RatioProperty, value); }
        }

        public double FixedFocus
        {
            get { return (double)GetValue(FixedFocusProperty); }
            set { SetValue(FixedFocusProperty, value); }
        }

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        /// <summary>
        /// True for any FixedFocus above -1, so the default of -1 and anything lower mean no fixed
        /// focus, while 0 or -0.5 both count as fixed.
        /// </summary>
        public bool IsFixedFocus
        {
            get { return FixedFocus > -1; }
        }

        /// <summary>
        /// Draws the full frame in three steps: it sets Padding to three border widths so content
        /// sits inside the inner outline, fills the background rectangle, then fills and strokes
        /// one closed path whose first loop is the outer rounded rectangle and whose second,
        /// unstroked loop is the inner one.
        /// </summary>
        protected void DrawUndirected(DrawingContext dc)
        {
            // Example: a BorderWidth of 2 is raised to 4, giving Padding 12 on every side and an
            // inner corner radius of 4/3.
            double borderWidth = Math.Max(BorderWidth, MinBorderWidth);
            Padding = new System.Windows.Thickness(3*borderWidth);
            double width = ActualWidth;
            double height = ActualHeight;
           
            // With dy at 0, the -dy terms in the bottom-edge coordinates of the path change
            // nothing.
            double dy = 0;
            // create an out-border
            borderWidth = Math.Max(BorderWidth, MinBorderWidth);
            // One radius serves both the background corners and the inner arcs; a border width of
            // 6 gives a radius of 2.
            double radius = borderWidth / 3;
            // The background is painted only when BorderBrush is set, covering the whole
            // ActualWidth by ActualHeight with corners of the inner radius.
            if (BorderBrush != null)
            {
                // the background rect is really the border
                dc.DrawRoundedRectangle(Background, null, new Rect(0, 0, width, height), radius, radius);
            }

            // lastly, draw the inner border
            PathGeometry pathGeometry =
                new PathGeometry(
                    new[]
                        {
                            new PathFigure(new Point(0, height/2),
                                          new PathSegment[] {
                                              // ..0....1:TOP
                                              new LineSegment(new Point(0, borderWidth), true),
                                              // ...)
                                              new ArcSegment(new Point(borderWidth, 0),new Size(borderWidth, borderWidth), 0, false, SweepDirection.Clockwise, true),
                                              // ..................2
                                              // .................3
                                              new LineSegment(new Point(width - borderWidth, 0) , true),
                                              //                  |
                                              //                  4
                                              //                  5
                                              new ArcSegment(new Point(width  , borderWidth) ,new Size(borderWidth, borderWidth), 0, false, SweepDirection.Clockwise, true),
                                              //                  |
                                              //                  6
                                              //                 .
                                              new LineSegment(new Point(width  , height-borderWidth-dy) , true),
                                              //               ) 7
                                              new ArcSegment(new Point(width  - borderWidth  , height-dy) ,new Size(borderWidth, borderWidth), 0, false, SweepDirection.Clockwise, true),
                                              // 8:BOTTOM......
                                              new LineSegment(new Point(borderWidth, height-dy) , true),
                                              //             (
                                              new ArcSegment(new Point(0, height-borderWidth-dy) ,new Size(borderWidth, borderWidth), 0, false, SweepDirection.Clockwise, true),
                                              // ( 9
                                              new LineSegment(new Point(0, height/2),true),
                                              // ..(
                                              new LineSegment(new Point(borderWidth, height/2), false),
                                              // .................................13
                                              // .................................12
                                              new LineSegment(new Point(borderWidth, height-dy-borderWidth-(radius)), false),
                                              // 11) 
                                              new ArcSegment(new Point(borderWidth +(radius), height-dy-borderWidth), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, false),
                                              new LineSegment(new Point(width - borderWidth - (radius), height-dy-borderWidth), false),
                                              // 10)
                                              new ArcSegment(new Point(width - borderWidth, height-dy-borderWidth-(radius)), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, false),
                                              // .................................17
                                              // .................................16
                                              new LineSegment(new Point(width - borderWidth, borderWidth + (radius)), false),
                                              // 15)
                                              new ArcSegment(new Point(width - borderWidth - (radius), borderWidth), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, false),
                                              // 14)
                                              new LineSegment(new Point(borderWidth + (radius), borderWidth), false),
                                              new ArcSegment(new Point(borderWidth, 0+borderWidth + (radius)), new Size(radius, radius), 0, false, SweepDirection.Counterclockwise, false),
                                              // .................................18
                                              new LineSegment(new Point(borderWidth, height/2),false),
                                              // ........^^^^^^^^^^^19
                                              new LineSegment(new Point(0, height/2),false),
                                          },
                                          true)
                        });
            // PathGeometry uses the EvenOdd fill rule by default, so the area inside the inner
            // loop is enclosed twice and left unfilled. BorderBrush therefore fills only the ring
            // between the two outlines, and the background shows through in the middle. The inner
            // segments are not stroked, so StrokePen outlines only the outer edge. A null brush or
            // pen skips that part of the drawing.
            dc.DrawGeometry(BorderBrush, StrokePen, pathGeometry);
        }

        /// <summary>
        /// The four side methods are virtual hooks; here each one just draws the undirected frame,
        /// and a subclass can override one to draw that side differently.
        /// </summary>
        protected virtual void DrawLeft(DrawingContext dc)
        {
            DrawUndirected(dc);
        }

        protected virtual void DrawRight(DrawingContext dc)
        {
            DrawUndirected(dc);
        }

        protected virtual void DrawTop(DrawingContext dc)
        {
            DrawUndirected(dc);
        }

        protected virtual void DrawBottom(DrawingContext dc)
        {
            DrawUndirected(dc);
        }


        protected override void OnRender(DrawingContext dc)
        {
            // Each placement is mapped to the side facing the target, so a tooltip placed above
            // its target is drawn by DrawBottom.
            switch (DirectOrientation)
            {
                    // it seems that when the tooltip is at its optimal position, it is set to custom
                    // this allows the tip to prevent clipping
                case PlacementMode.Top:
                case PlacementMode.Custom:
                    DrawBottom(dc);
                    break;

                case PlacementMode.Bottom:
                    DrawTop(dc);
                    break;

                case PlacementMode.Right:
                    DrawLeft(dc);
                    break;

                case PlacementMode.Left:
                    DrawRight(dc);
                    break;

                // Placements such as Mouse, Center, Absolute or Relative end here and get the
                // undirected frame.
                default:
                    DrawUndirected(dc);
                    break;
            }
        }
    }
}
