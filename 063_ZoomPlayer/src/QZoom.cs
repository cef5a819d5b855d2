/*
 * Maintains a selection rectangle, grid_rect, inside the canvas canvas_map, and turns its position
 * and size into zoom factors and offsets. The rectangle changes in four ways: thumb drags that
 * resize or pan it, SetZoom jumping to a numbered zoom level, SetZoomRect stepping one level in or
 * out, and canvas resizes that rescale it proportionally. After each change Calcute raises
 * OnZoomChange with canvas-to-rectangle scale ratios and the rectangle's top-left corner as
 * fractions of the canvas size. The Zoom level runs from m_MinZoom (whole canvas) to m_MaxZoom,
 * and it is tracked separately from the rectangle's actual size.
 */
namespace ZoomPlayer {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    /// <summary>
    /// zoom.xaml 的交互逻辑
    /// </summary>
    public partial class QZoom : UserControl {

        /// <summary>
        /// Receives the horizontal and vertical scale factors (canvas size divided by rectangle
        /// size) and the rectangle's left and top offsets as fractions of the canvas width and
        /// height.
        /// </summary>
        public delegate void ZoomChangeDelegate(double scalex, double scaley, double movex, double movey);

        /// <summary>
        /// Stays false until canvas_map first reports a non-zero size. Until then, a size change is
        /// treated as initial layout rather than as a proportional rescale of an existing
        /// rectangle.
        /// </summary>
        bool m_Init = false;

        /// <summary>
        /// The current zoom level. SetZoom and SetZoomRect keep it between m_MinZoom and m_MaxZoom,
        /// but the public setter itself does not clamp it.
        /// </summary>
        public int Zoom { get; set; }

        /// <summary>
        /// Also sets the step size: SetZoom divides the canvas into m_MaxZoom parts and SetZoomRect
        /// into m_MaxZoom + 1 parts.
        /// </summary>
        double m_MaxZoom = 11;
        double m_MinZoom = 1;

        public event ZoomChangeDelegate OnZoomChange;

        public QZoom() {
            m_Init = false;
            InitializeComponent();
            // Zoom 1 equals m_MinZoom, the whole-canvas level.
            Zoom = 1;
        }

        private void thumb_lefttop_DragDelta(object sender, DragDeltaEventArgs e) {
            // Only the dominant axis of the drag is applied, so a diagonal drag moves one edge at
            // a time.
            if (Math.Abs(e.HorizontalChange) >= Math.Abs(e.VerticalChange)) {
                double lefttmp = Canvas.GetLeft(grid_rect);
                // Moves the left edge while the right edge stays fixed. The change is rejected if
                // the edge would leave the canvas or the width would become negative.
                if (lefttmp + e.HorizontalChange >= 0 && grid_rect.Width - e.HorizontalChange >= 0) {
                    Canvas.SetLeft(grid_rect, lefttmp + e.HorizontalChange);
                    grid_rect.Width = grid_rect.Width - e.HorizontalChange;
                }
            }
            else {
                double toptmp = Canvas.GetTop(grid_rect);
                // Only the top bound is checked here, so a downward drag is not stopped when the
                // height reaches zero.
                if (toptmp + e.VerticalChange >= 0) {
                    Canvas.SetTop(grid_rect, toptmp + e.VerticalChange);
                    grid_rect.Height = grid_rect.Height - e.VerticalChange;
                }
            }
            Calcute();
        }

        private void thumb_righttop_DragDelta(object sender, DragDeltaEventArgs e) {
            if (Math.Abs(e.HorizontalChange) >= Math.Abs(e.VerticalChange)) {
                double lefttmp = Canvas.GetLeft(grid_rect);
                // Grows or shrinks the width from the right edge, which is allowed while the right
                // edge stays within the canvas.
                if (grid_rect.Width + e.HorizontalChange + lefttmp <= canvas_map.ActualWidth) {
                    grid_rect.Width = grid_rect.Width + e.HorizontalChange;
                }
            }
            else {
                double toptmp = Canvas.GetTop(grid_rect);
                if (toptmp + e.VerticalChange >= 0) {
                    Canvas.SetTop(grid_rect, toptmp + e.VerticalChange);
                    grid_rect.Height = grid_rect.Height - e.VerticalChange;
                }
            }
            Calcute();
        }

        private void thumb_leftbottom_DragDelta(object sender, DragDeltaEventArgs e) {
            double left_test = e.HorizontalChange;
            double top_test = e.VerticalChange;
        }

        private void thumb_rightbottom_DragDelta(object sender, DragDeltaEventArgs e) {
            // One drag resizes both dimensions. The dominant axis takes the raw delta, and the
            // other axis takes the delta scaled by a ratio of the canvas dimensions. Each axis is
            // checked against the far canvas edge on its own.
            if (Math.Abs(e.HorizontalChange) >= Math.Abs(e.VerticalChange)) {
                double lefttmp = Canvas.GetLeft(grid_rect);
                if (grid_rect.Width + e.HorizontalChange + lefttmp <= canvas_map.ActualWidth) {
                    grid_rect.Width = grid_rect.Width + e.HorizontalChange;
                }

                // Dividing by height/width multiplies by width/height. For an 800x400 canvas, a
                // 10-pixel horizontal drag gives a height change of 20.
                double changetmp = e.HorizontalChange / (canvas_map.ActualHeight / canvas_map.ActualWidth);
                double toptmp = Canvas.GetTop(grid_rect);
                if (grid_rect.Height + changetmp + toptmp <= canvas_map.ActualHeight) {
                    grid_rect.Height = grid_rect.Height + changetmp;
                }
            }
            else {
                double toptmp = Canvas.GetTop(grid_rect);
                if (grid_rect.Height + e.VerticalChange + toptmp <= canvas_map.ActualHeight) {
                    grid_rect.Height = grid_rect.Height + e.VerticalChange;
                }

                // This is the mirror case. On an 800x400 canvas, a 10-pixel vertical drag gives a
                // width change of 10 / 2 = 5.
                double changetmp = e.VerticalChange / (canvas_map.ActualWidth / canvas_map.ActualHeight);
                double lefttmp = Canvas.GetLeft(grid_rect);
                if (grid_rect.Width + changetmp + lefttmp <= canvas_map.ActualWidth) {
                    grid_rect.Width = grid_rect.Width + changetmp;
                }
            }
            Calcute();
        }

        private void thumb_move_DragDelta(object sender, DragDeltaEventArgs e) {
            // Pans without resizing. Each axis moves only if the whole rectangle stays inside the
            // canvas, so a move toward a wall stops in that axis but can still slide along the
            // other.
            if (e.HorizontalChange != 0) {
                double lefttmp = Canvas.GetLeft(grid_rect);
                if (lefttmp + e.HorizontalChange >= 0 && lefttmp + e.HorizontalChange + grid_rect.Width <= canvas_map.ActualWidth) {
                    Canvas.SetLeft(grid_rect, lefttmp + e.HorizontalChange);
                }
            }
            if (e.VerticalChange != 0) {
                double toptmp = Canvas.GetTop(grid_rect);
                if (toptmp + e.VerticalChange >= 0 && toptmp + e.VerticalChange + grid_rect.Height <= canvas_map.ActualHeight) {
                    Canvas.SetTop(grid_rect, toptmp + e.VerticalChange);
                }
            }

            // Skipping Calcute on a zero delta avoids raising OnZoomChange when nothing moved.
            if (e.HorizontalChange != 0 || e.VerticalChange != 0)
                Calcute();
        }

        private void canvas_map_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (m_Init) {
                // Both ratios use the previous size. For example, a canvas going from 400 to 800
                // wide doubles the rectangle's left offset and its width, so its relative
                // placement is kept.
                double hscale = e.NewSize.Width / e.PreviousSize.Width;
                double vscale = e.NewSize.Height / e.PreviousSize.Height;
                if (hscale != 1) {
                    double lefttmp = Canvas.GetLeft(grid_rect);
                    lefttmp = lefttmp * hscale;
                    Canvas.SetLeft(grid_rect, lefttmp);
                    grid_rect.Width = grid_rect.Width * hscale;
                }

                if (vscale != 1) {
                    double toptmp = Canvas.GetTop(grid_rect);
                    toptmp = toptmp * vscale;
                    Canvas.SetTop(grid_rect, toptmp);
                    grid_rect.Height = grid_rect.Height * vscale;
                }

                Calcute();
            }
            else {
                // Initial layout waits for a real size. A rectangle with no width or height set
                // (NaN) is sized to fill the canvas, and a preset one is scaled from the previous
                // size.
                if (e.NewSize.Width > 0 && e.NewSize.Height > 0) {
                    m_Init = true;

                    if (double.IsNaN(grid_rect.Width)) {
                        grid_rect.Width = e.NewSize.Width;
                    }
                    else {
                        double hscale = e.NewSize.Width / e.PreviousSize.Width;
                        double lefttmp = Canvas.GetLeft(grid_rect);
                        Canvas.SetLeft(grid_rect, lefttmp * hscale);
                        grid_rect.Width = grid_rect.Width * hscale;
                    }

                    if (double.IsNaN(grid_rect.Height)) {
                        grid_rect.Height = e.NewSize.Height;
                    }
                    else {
                        double vscale = e.NewSize.Height / e.PreviousSize.Height;
                        double toptmp = Canvas.GetTop(grid_rect);
                        Canvas.SetTop(grid_rect, toptmp * vscale);
                        grid_rect.Height = grid_rect.Height * vscale;
                    }
                }
            }
        }

        /// <summary>
        /// The scale is canvas/rectangle. For a canvas 800 wide with the rectangle 400 wide at left
        /// 200, scalex is 2 and movex is 0.25. Nothing is computed when no handler is attached.
        /// </summary>
        void Calcute() {
            if (OnZoomChange != null) {
                double lefttmp = Canvas.GetLeft(grid_rect);
                double toptmp = Canvas.GetTop(grid_rect);

                OnZoomChange(canvas_map.ActualWidth / grid_rect.Width, canvas_map.ActualHeight / grid_rect.Height, lefttmp / canvas_map.ActualWidth, toptmp / canvas_map.ActualHeight);
            }
        }

        /// <summary>
        /// Clearing the flag makes the next non-empty size change run the initial-layout branch
        /// again.
        /// </summary>
        public void Init() {
            m_Init = false;
        }

        /// <summary>
        /// Clamps the requested level to the zoom range and rebuilds the rectangle for it. Nothing
        /// happens if the clamped level equals the current one. Returns true in every case.
        /// </summary>
        public bool SetZoom(int data) {
            bool ret = true;

            int curzoom = data;
            if (curzoom > m_MaxZoom) {
                curzoom = (int)m_MaxZoom;
            }
            else if (curzoom < m_MinZoom) {
                curzoom = (int)m_MinZoom;
            }

            if (curzoom != Zoom) {
                // The direction is taken before Zoom is overwritten, because the zoom-in and
                // zoom-out paths lay out the rectangle differently.
                bool isincreate = curzoom > Zoom;

                Zoom = curzoom;
                curzoom = curzoom - 1;
                // Maps level n to 12 - n canvas-elevenths. With the canvas 1100 wide and level 3,
                // widthtmp is 100 and widthzoom is 900.
                curzoom = (int)m_MaxZoom - curzoom;

                double widthtmp = canvas_map.ActualWidth / m_MaxZoom;
                double heighttmp = canvas_map.ActualHeight / m_MaxZoom;

                double widthzoom = widthtmp * curzoom;
                double heightzoom = heighttmp * curzoom;

                double lefttmp = Canvas.GetLeft(grid_rect);
                double toptmp = Canvas.GetTop(grid_rect);

                // Zooming in shifts the corner by half a step and sets the size from the target
                // level, regardless of the current size. In the example above, left grows by 50
                // and the width becomes 850.
                if (isincreate) {
                    Canvas.SetLeft(grid_rect, lefttmp + widthtmp / 2);
                    Canvas.SetTop(grid_rect, toptmp + heighttmp / 2);

                    grid_rect.Width = widthzoom - widthtmp / 2;
                    grid_rect.Height = heightzoom - heighttmp / 2;
                }
                else {
                    // Returning to the minimum level resets the rectangle to cover the whole
                    // canvas.
                    if (Zoom == m_MinZoom) {
                        lefttmp = 0;
                        widthtmp = (double)canvas_map.ActualWidth;
                    }
                    else {
                        // Otherwise the rectangle widens by one step around its centre: left moves
                        // back half a step and the width grows a full step. It is then pushed back
                        // inside the canvas.
                        lefttmp = lefttmp - widthtmp / 2;
                        widthtmp = grid_rect.Width + widthtmp;

                        if (lefttmp < 0 && widthtmp > canvas_map.ActualWidth) {
                            lefttmp = 0;
                            widthtmp = (double)canvas_map.ActualWidth;
                        }
                        else if (lefttmp < 0 && widthtmp <= canvas_map.ActualWidth) {
                            lefttmp = 0;
                            widthtmp = widthtmp + Math.Abs(lefttmp);
                        }
                        else if (lefttmp >= 0 && (widthtmp + lefttmp) > canvas_map.ActualWidth) {
                            lefttmp = lefttmp - ((widthtmp + lefttmp) - (double)canvas_map.ActualWidth);
                        }

                        if (lefttmp < 0)
                            lefttmp = 0;
                        // This final clamp ensures the right edge never passes the canvas edge
                        // after the adjustments above.
                        if (widthtmp > (canvas_map.ActualWidth - lefttmp))
                            widthtmp = (canvas_map.ActualWidth - lefttmp);
                    }

                    Canvas.SetLeft(grid_rect, lefttmp);
                    grid_rect.Width = widthtmp;

                    // The vertical axis repeats the horizontal clamping with top, height and
                    // canvas height.
                    if (Zoom == m_MinZoom) {
                        toptmp = 0;
                        heighttmp = (double)canvas_map.ActualHeight;
                    }
                    else {
                        toptmp = toptmp - heighttmp / 2;
                        heighttmp = grid_rect.Height + heighttmp;

                        if (toptmp < 0 && heighttmp > canvas_map.ActualHeight) {
                            toptmp = 0;
                            heighttmp = (double)canvas_map.ActualHeight;
                        }
                        else if (lefttmp < 0 && heighttmp <= canvas_map.ActualHeight) {
                            toptmp = 0;
                            heighttmp = heighttmp + Math.Abs(toptmp);
                        }
                        else if (toptmp >= 0 && (heighttmp + toptmp) > canvas_map.ActualHeight) {
                            toptmp = toptmp - ((heighttmp + toptmp) - (double)canvas_map.ActualHeight);
                        }

                        if (toptmp < 0)
                            toptmp = 0;
                        if (heighttmp > (canvas_map.ActualHeight - toptmp))
                            heighttmp = (canvas_map.ActualHeight - toptmp);
                    }

                    Canvas.SetTop(grid_rect, toptmp);
                    grid_rect.Height = heighttmp;
                }

                Calcute();
            }

            return ret;
        }

        /// <summary>
        /// Steps one level in (zoom &gt; 0) or out (zoom &lt;= 0) by changing the current rectangle
        /// by one twelfth of the canvas, with the centre kept where bounds allow.
        /// </summary>
        public void SetZoomRect(int zoom) {
            double widthtmp = canvas_map.ActualWidth / (m_MaxZoom + 1);
            double heighttmp = canvas_map.ActualHeight / (m_MaxZoom + 1);
            double lefttmp = Canvas.GetLeft(grid_rect);
            double toptmp = Canvas.GetTop(grid_rect);

            if (zoom > 0) {
                // Zooming in is refused at the maximum level, or when the rectangle is no larger
                // than one step, so the width and height never drop to zero or below.
                if (Zoom < m_MaxZoom && grid_rect.Width > widthtmp && grid_rect.Height > heighttmp) {
                    Zoom = Zoom + 1;

                    // Shifting by half a step while shrinking by a full step keeps the centre
                    // fixed. For example, width 600 with step 100 at left 0 becomes width 500 at
                    // left 50.
                    Canvas.SetLeft(grid_rect, lefttmp + widthtmp / 2);
                    Canvas.SetTop(grid_rect, toptmp + heighttmp / 2);

                    grid_rect.Width = grid_rect.Width - widthtmp;
                    grid_rect.Height = grid_rect.Height - heighttmp;
                }
            }
            else {
                // Zooming out grows the rectangle by one step and clamps it into the canvas, using
                // the same edge rules as SetZoom.
                if (Zoom > m_MinZoom) {
                    Zoom = Zoom - 1;

                    lefttmp = lefttmp - widthtmp / 2;
                    widthtmp = grid_rect.Width + widthtmp;
                    if (lefttmp < 0 && widthtmp > canvas_map.ActualWidth) {
                        lefttmp = 0;
                        widthtmp = (double)canvas_map.ActualWidth;
                    }
                    else if (lefttmp < 0 && widthtmp <= canvas_map.ActualWidth) {
                        lefttmp = 0;
                        widthtmp = widthtmp + Math.Abs(lefttmp);
                    }
                    else if (lefttmp >= 0 && (widthtmp + lefttmp) > canvas_map.ActualWidth) {
                        lefttmp = lefttmp - ((widthtmp + lefttmp) - (double)canvas_map.ActualWidth);
                    }

                    if (lefttmp < 0)
                        lefttmp = 0;
                    if (widthtmp > (canvas_map.ActualWidth - lefttmp))
                        widthtmp = (canvas_map.ActualWidth - lefttmp);

                    Canvas.SetLeft(grid_rect, lefttmp);
                    grid_rect.Width = widthtmp;

                    toptmp = toptmp - heighttmp / 2;
                    heighttmp = grid_rect.Height + heighttmp;
                    if (toptmp < 0 && heighttmp > canvas_map.ActualHeight) {
                        toptmp = 0;
                        heighttmp = (double)canvas_map.ActualHeight;
                    }
                    else if (lefttmp < 0 && heighttmp <= canvas_map.ActualHeight) {
                        toptmp = 0;
                        heighttmp = heighttmp + Math.Abs(toptmp);
                    }
                    else if (toptmp >= 0 && (heighttmp + toptmp) > canvas_map.ActualHeight) {
                        toptmp = toptmp - ((heighttmp + toptmp) - (double)canvas_map.ActualHeight);
                    }

                    if (toptmp < 0)
                        toptmp = 0;
                    if (heighttmp > (canvas_map.ActualHeight - toptmp))
                        heighttmp = (canvas_map.ActualHeight - toptmp);

                    Canvas.SetTop(grid_rect, toptmp);
                    grid_rect.Height = heighttmp;
                }
            }

            // Runs even when the zoom was refused, so listeners are notified on every call.
            Calcute();
        }
    }
}
