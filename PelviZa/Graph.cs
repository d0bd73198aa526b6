/*
 * A WPF control that plots named curves, annotations, draggable markers, histograms and density
 * images on a canvas surface, with axes and an optional overview strip. The state lists hold what
 * is drawn, and the visible range (viewXMin..viewYMax) maps data to surface pixels through
 * ToPixelX/ToPixelY and back through ToDataX/ToDataY. Almost every public mutator ends in
 * RefreshGraphWithoutAxisChange, which clears the surface and redraws everything in a fixed
 * back-to-front order. Range changes go through ShowRange, which recomputes tick steps and redraws
 * the axes before the surface; ShowInsideLimits clamps X first. Nothing is drawn while the surface
 * has no size, and its SizeChanged handler redraws everything once it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace PelviZa
{
    /// <summary>
    /// A graph drawn with WPF's own elements: curves, annotations, markers, axes, histograms and density of points
    /// </summary>
    public class Graph : UserControl, IGraph
    {
        #region State
        //This region includes what the graph draws and how it is viewed

        private class Curve
        {
            /// <summary>
            /// Curves are found by this exact name, or by prefix in the *StartingWith methods; Draw
            /// with an existing name replaces that curve's points instead of adding a second curve.
            /// </summary>
            public string Name;
            /// <summary>
            /// X and Y are parallel arrays: PixelPoints, DrawPoints and getHistogramGrid loop over
            /// X.Length and index Y with the same i, so Y needs at least as many items as X.
            /// </summary>
            public double[] X;
            public double[] Y;
            /// <summary>
            /// DrawCurve switches on this: LineSeries is a polyline, Histogram is vertical bars,
            /// and every other value is drawn as a point image, colour-graded only for
            /// SmoothedColorDensitySeries.
            /// </summary>
            public InitialGraphType Type;
            public Color Color;
        }

        /// <summary>
        /// Hidden annotations keep their data and their place in the list, so showing one again
        /// restores it at the same depth unless it is moved to the front or back.
        /// </summary>
        private class Annotation
        {
            public string Name;
            public AnnotationType Type;
            public Color Color;
            /// <summary>
            /// Fill is used only by LineSeries, which becomes a filled polygon, and
            /// LineAndBoxAnnotation, whose box is filled; both use the colour at alpha 80.
            /// </summary>
            public bool Fill;
            public double[] X;
            public double[] Y;
            /// <summary>
            /// Starts visible, so AddAnnotation shows a new annotation on the next redraw without a
            /// separate Show call.
            /// </summary>
            public bool Visible = true;
        }

        /// <summary>
        /// Value is in data units of the first X axis when Vertical is true, and in Y units
        /// otherwise.
        /// </summary>
        private class Marker
        {
            public string Name;
            public bool Vertical;
            public double Value;
            /// <summary>
            /// A highlighted marker is drawn orange and two pixels thick instead of in the
            /// elements' colour.
            /// </summary>
            public bool Highlighted;
        }

        /// <summary>
        /// Decides what a left drag on empty surface does; with None, a press that hits no marker
        /// or curve starts no drag at all.
        /// </summary>
        private enum MouseMode
        {
            None,
            ZoomX,
            ZoomXY,
            Pan
        }

        /// <summary>
        /// In pixels; used as the grab distance for markers, the hit distance for curves, and the
        /// smallest zoom box side that still zooms.
        /// </summary>
        private const double HitDistance = 4;
        /// <summary>
        /// The largest histogram or density value reaches this fraction of the surface's height
        /// (along X) or width (along Y).
        /// </summary>
        private const double ProfileShare = 0.25;
        /// <summary>
        /// Evenly spaced colour stops for GradeColor; with five stops each quarter of the 0..1
        /// fraction blends two neighbours.
        /// </summary>
        private static readonly Color[] Grades = { Colors.Blue, Colors.Cyan, Colors.Lime, Colors.Yellow, Colors.Red };

        /// <summary>
        /// Drawn in list order, so later curves lie on top; CurveAt searches from the end so the
        /// topmost curve wins a click.
        /// </summary>
        private readonly List<Curve> curves = new List<Curve>();
        private readonly List<Annotation> annotations = new List<Annotation>();
        private readonly List<Marker> markers = new List<Marker>();
        /// <summary>
        /// The data range currently mapped onto the surface; every pixel conversion divides by
        /// viewXMax - viewXMin or viewYMax - viewYMin.
        /// </summary>
        private double viewXMin = 0, viewXMax = 1, viewYMin = 0, viewYMax = 1;
        /// <summary>
        /// Set by ApplyAutoScale; SetScaleToDefault returns to this range and the overview maps the
        /// whole data through it.
        /// </summary>
        private double initialXMin = 0, initialXMax = 1, initialYMin = 0, initialYMax = 1;
        /// <summary>
        /// NaN means no limits; ShowInsideLimits tests only xLimitMin for NaN before clamping.
        /// </summary>
        private double xLimitMin = double.NaN, xLimitMax = double.NaN;
        /// <summary>
        /// Tick spacing in data units, recomputed by SetAxesSteps from the visible range each time
        /// ShowRange runs.
        /// </summary>
        private double xStep = 0.1, yStep = 0.1;
        /// <summary>
        /// False until a range is set or auto scaling finds data; while false, Draw auto scales
        /// after every call, afterwards it keeps the current range.
        /// </summary>
        private bool isScaled;
        private MouseMode mouseMode = MouseMode.None;
        /// <summary>
        /// Pixel where a zoom or pan drag began; panning moves it to each new mouse position, and
        /// it is null whenever no such drag is active.
        /// </summary>
        private Point? dragStart;
        /// <summary>
        /// Non-null from a press on a marker until the button is released; while set, mouse moves
        /// drag the marker and never pan or zoom.
        /// </summary>
        private Marker draggedMarker;
        /// <summary>
        /// Receives the vertical markers' values and the horizontal markers' values; text i belongs
        /// to the i-th marker with vertical markers counted first.
        /// </summary>
        private Func<double[], double[], string[]> getMarkerMessages;
        private bool isSelectionEnabled;
        /// <summary>
        /// Kept as a name, so it can outlive the curve it named; IsCurveSelected checks that the
        /// curve still exists.
        /// </summary>
        private string selectedCurveName;
        /// <summary>
        /// The density image is stretched over densityArea, which is in data units, so it follows
        /// later zooming and panning.
        /// </summary>
        private BitmapSource densityImage;
        private Rect densityArea;
        /// <summary>
        /// Points of (cell centre, sum) built by SumInsideMarkers and drawn as bars by DrawProfile.
        /// </summary>
        private List<Point> xHistogram, yHistogram;
        /// <summary>
        /// Density profiles of (position, density), drawn as orange lines along the bottom and the
        /// left side.
        /// </summary>
        private PointList densityPointsOfX, densityPointsOfY;
        private Color foregroundColor = Colors.White;
        /// <summary>
        /// An empty or null X2 unit collapses the second X axis in DrawAxes.
        /// </summary>
        private string xUnit = "", yUnit = "", x2Unit = "";
        /// <summary>
        /// Multiplies first-axis X values to give the second axis's labels and the values for
        /// xAxisId 1.
        /// </summary>
        private double x2Factor = 1;

        private readonly Border border = new Border();
        private readonly TextBlock title = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        /// <summary>
        /// Clipping cuts curves and markers whose pixels fall outside the visible range at the
        /// surface edge.
        /// </summary>
        private readonly Canvas surface = new Canvas { ClipToBounds = true };
        private readonly Canvas xAxis = new Canvas { Height = 30, ClipToBounds = true };
        private readonly Canvas x2Axis = new Canvas { Height = 20, ClipToBounds = true, Visibility = Visibility.Collapsed };
        /// <summary>
        /// The Y tick marks are drawn at this canvas's right edge, against the surface.
        /// </summary>
        private readonly Canvas yAxis = new Canvas { Width = 60, ClipToBounds = true };
        /// <summary>
        /// Collapsed until ChangeOverviewVisibility shows it; DrawOverview draws nothing while it
        /// is hidden.
        /// </summary>
        private readonly Canvas overview = new Canvas { Height = 40, ClipToBounds = true, Visibility = Visibility.Collapsed };
        /// <summary>
        /// One rectangle reused for every zoom drag: added to the surface on the first move of a
        /// drag and removed on release.
        /// </summary>
        private readonly Rectangle zoomBox = new Rectangle();

        #endregion


        #region EstablishingParameters
        //This region includes the layout of the graph and its settings

        public Graph()
        {
            // Two columns (Y axis, then surface) and five rows: title, second X axis, surface, X
            // axis and overview.
            Grid layout = new Grid();
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            // Only the third row takes a star height, so the surface gets all the space the title,
            // axes and overview leave.
            foreach (GridLength height in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto })
                layout.RowDefinitions.Add(new RowDefinition { Height = height });
            Place(layout, title, 0, 1);
            Place(layout, x2Axis, 1, 1);
            Place(layout, yAxis, 2, 0);
            Place(layout, surface, 2, 1);
            Place(layout, xAxis, 3, 1);
            Place(layout, overview, 4, 1);
            border.Child = layout;
            Content = border;

            surface.MouseLeftButtonDown += Surface_MouseLeftButtonDown;
            surface.MouseMove += Surface_MouseMove;
            surface.MouseLeftButtonUp += Surface_MouseLeftButtonUp;
            // The data-to-pixel mapping depends on the surface's ActualWidth and ActualHeight, so
            // every resize redraws axes and surface.
            surface.SizeChanged += (sender, e) => Refresh();
            // Gives the default black background and white elements; its Refresh draws nothing yet
            // because the surface has no size before layout.
            SetGraphColor(System.Drawing.Color.Black, System.Drawing.Color.White);
        }

        /// <summary>
        /// Puts an element in a grid cell and adds it to the grid's children.
        /// </summary>
        private static void Place(Grid layout, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            layout.Children.Add(element);
        }

        public string GraphTitle
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        public string XUnit
        {
            get { return xUnit; }
            // The unit setters redraw only the axes, not the surface.
            set { xUnit = value; DrawAxes(); }
        }

        public string YUnit
        {
            get { return yUnit; }
            set { yUnit = value; DrawAxes(); }
        }

        public string X2Unit
        {
            get { return x2Unit; }
            set { x2Unit = value; DrawAxes(); }
        }

        /// <summary>
        /// The second X axis shows X times this factor
        /// </summary>
        public double X2Factor
        {
            get { return x2Factor; }
            set { x2Factor = value; DrawAxes(); }
        }

        public bool IsPeriodic { get; set; }

        public bool IsColorGraded { get; set; }

        /// <summary>
        /// On a light theme, curves drawn without a colour are dark
        /// </summary>
        public bool LightTheme { get; set; }

        /// <summary>
        /// Pixels per X unit over pixels per Y unit that auto scaling keeps; NaN keeps none
        /// </summary>
        public double DesiredAspectRatio { get; set; } = double.NaN;

        #endregion


        #region GeneralEventHandlers
        //This region includes the events that the graph raises, with its surface as sender

        public event EventHandler StopAutoScalingRequestedByGraph;

        /// <summary>
        /// These On* methods are public and simply raise their events; the graph itself passes its
        /// surface as sender.
        /// </summary>
        public void OnStopAutoScalingRequestedByGraph(object sender, EventArgs e)
        {
            StopAutoScalingRequestedByGraph?.Invoke(sender, e);
        }

        public event EventHandler GraphMousedown;

        public void OnGraphMousedown(object sender, EventArgs e)
        {
            GraphMousedown?.Invoke(sender, e);
        }

        public event EventHandler MarkersDrag;

        /// <summary>
        /// Unlike the other events, MarkersDrag is raised with the graph itself as sender.
        /// </summary>
        public void OnMarkersDragging()
        {
            MarkersDrag?.Invoke(this, EventArgs.Empty);
        }

        public event System.Windows.Forms.MouseEventHandler GraphMouseMove;

        /// <summary>
        /// Carries Windows Forms mouse arguments, which Surface_MouseMove builds from the WPF
        /// position.
        /// </summary>
        public void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            GraphMouseMove?.Invoke(sender, e);
        }

        public event EventHandler SeriesSelection;

        public void OnSeriesSelection(object sender, EventArgs e)
        {
            SeriesSelection?.Invoke(sender, e);
        }

        /// <summary>
        /// The hash code of the surface that raises the mouse events
        /// </summary>
        public double GetSurfaceHashCode()
        {
            // Events from the mouse handlers carry the surface as sender, so this value equals
            // sender.GetHashCode() for them.
            return surface.GetHashCode();
        }

        #endregion


        #region Curve
        //This region includes the methods that draw and handle curves

        /// <summary>
        /// Adds or replaces the named curve and redraws
        /// </summary>
        public void Draw(string curveName, double[] x, double[] y, InitialGraphType initialGraphType, Color? c = null)
        {
            // Exact-name lookup; only the first curve with the name is updated.
            Curve curve = curves.FirstOrDefault(k => k.Name == curveName);
            if (curve == null)
            {
                // A new curve takes the theme's default colour; an existing curve keeps its colour
                // unless c is given.
                curve = new Curve { Name = curveName, Color = LightTheme ? Colors.DarkBlue : Colors.Yellow };
                curves.Add(curve);
            }
            // The arrays are stored by reference, so changes the caller makes to them later appear
            // on the next redraw.
            curve.X = x;
            curve.Y = y;
            curve.Type = initialGraphType;
            if (c.HasValue)
                curve.Color = c.Value;

            // Once a range is set, new data is drawn in that range; before that, each Draw
            // rescales to all curves' data.
            if (isScaled)
                RefreshGraphWithoutAxisChange();
            else
                ApplyAutoScale();
        }

        public int GetNumberOfCurves()
        {
            return curves.Count;
        }

        public void RemoveCurveAt(int index)
        {
            // List.RemoveAt throws ArgumentOutOfRangeException for an index outside 0..count-1;
            // the view range stays as it is.
            curves.RemoveAt(index);
            RefreshGraphWithoutAxisChange();
        }

        public int NumberOfSeriesStartingWith(string curveName)
        {
            // Counts every curve whose name begins with the given text, including an exact match.
            return curves.Count(k => k.Name.StartsWith(curveName));
        }

        public int NumberOfSeriesPoints(string curveName)
        {
            Curve curve = curves.FirstOrDefault(k => k.Name == curveName);
            // An unknown name gives 0 rather than an error.
            return curve == null ? 0 : curve.X.Length;
        }

        /// <summary>
        /// Removes the named curve
        /// </summary>
        public void Clear(string name)
        {
            // Removes every curve with the name; the view range is not changed.
            curves.RemoveAll(k => k.Name == name);
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Keeps the named curve without its points
        /// </summary>
        public void ClearPoints(string curveName)
        {
            // Unlike Clear, the curve keeps its name, colour and type, so a later Draw with the
            // name reuses them.
            ClearPointsOf(k => k.Name == curveName);
        }

        public void ClearCurveStartingWith(string curveName)
        {
            ClearPointsOf(k => k.Name.StartsWith(curveName));
        }

        private void ClearPointsOf(Func<Curve, bool> match)
        {
            foreach (Curve curve in curves.Where(match))
            {
                // Empty arrays, not null, so loops over the curve's points and SelectMany in auto
                // scaling still work.
                curve.X = new double[0];
                curve.Y = new double[0];
            }
            RefreshGraphWithoutAxisChange();
        }

        public void SetCurveColor(string name, Color color)
        {
            foreach (Curve curve in curves.Where(k => k.Name == name))
                curve.Color = color;
            // Recolours every curve with the exact name, overriding the colour Draw gave.
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Clears the curves, markers, histograms and density, and hides the annotations
        /// </summary>
        public void HideAndClearAll()
        {
            // The view range, selection name and marker message function are kept; only the drawn
            // content goes.
            curves.Clear();
            markers.Clear();
            // Annotations stay in the list hidden, so ShowAnnotation can bring them back with
            // their data.
            foreach (Annotation annotation in annotations)
                annotation.Visible = false;
            xHistogram = yHistogram = null;
            densityPointsOfX = densityPointsOfY = null;
            densityImage = null;
            RefreshGraphWithoutAxisChange();
        }

        #endregion


        #region SetSeriesSelection
        //This region includes the selection of a curve by a click on it

        public void AddSeriesSelectionEvent()
        {
            // From now on a left press that misses every marker selects the curve under the mouse,
            // if any.
            isSelectionEnabled = true;
        }

        public bool IsCurveSelected()
        {
            // The stored name may belong to a curve removed since, which then counts as no
            // selection.
            return selectedCurveName != null && curves.Any(k => k.Name == selectedCurveName);
        }

        public string GetSelectedCurveName()
        {
            return IsCurveSelected() ? selectedCurveName : null;
        }

        public void DeleteSelectedCurve()
        {
            if (IsCurveSelected())
                Clear(selectedCurveName);
            // The selection is cleared even when nothing was selected or the curve was already
            // gone.
            selectedCurveName = null;
        }

        /// <summary>
        /// The last drawn curve that passes within HitDistance pixels of the position, or null
        /// </summary>
        private Curve CurveAt(Point position)
        {
            // From the last curve to the first, so the curve drawn on top is found first.
            for (int k = curves.Count - 1; k >= 0; k--)
            {
                List<Point> points = PixelPoints(curves[k].X, curves[k].Y);
                for (int i = 0; i < points.Count; i++)
                {
                    // A line series is tested against the segment to its next point; other types,
                    // and a line's last point, against the point alone, as a zero-length segment.
                    Point next = curves[k].Type == InitialGraphType.LineSeries && i + 1 < points.Count ? points[i + 1] : points[i];
                    // Example: a line from (0,0) to (10,0) in pixels and a click at (5,3) is 3
                    // pixels away, within HitDistance, so that curve is returned.
                    if (DistanceToSegment(position, points[i], next) <= HitDistance)
                        return curves[k];
                }
            }
            return null;
        }

        private static double DistanceToSegment(Point p, Point a, Point b)
        {
            Vector ab = b - a;
            // t is the projection of p onto the segment clamped to 0..1, so points beyond either
            // end measure to that end; a zero-length segment gives t = 0, the distance to a.
            double t = ab.LengthSquared > 0 ? Math.Max(0, Math.Min(1, (p - a) * ab / ab.LengthSquared)) : 0;
            return (p - (a + t * ab)).Length;
        }

        #endregion


        #region Annotations
        //This region includes the annotations, kept by name in drawing order

        public void AddAnnotation(string name, AnnotationType annotationType, Color color, bool fillArea, double[] x, double[] y)
        {
            // Replacing by name also moves the annotation to the end of the list, so it is drawn
            // above the others.
            annotations.RemoveAll(a => a.Name == name);
            annotations.Add(new Annotation { Name = name, Type = annotationType, Color = color, Fill = fillArea, X = x, Y = y });
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Adds one coloured line annotation per named curve
        /// </summary>
        public void AddColoringAnnotation(List<string> curvesName, List<SortedDictionary<double, double>> curvesValue, List<Color> colors)
        {
            // SortedDictionary keys come out in ascending order, so each annotation's X values are
            // sorted; curvesValue and colors need at least as many items as curvesName.
            for (int i = 0; i < curvesName.Count; i++)
                AddAnnotation(curvesName[i], AnnotationType.LineSeries, colors[i], false, curvesValue[i].Keys.ToArray(), curvesValue[i].Values.ToArray());
        }

        public void ShowAnnotation(string name, bool bringToFront = false, bool sendToBack = false)
        {
            ShowAnnotations(a => a.Name == name, bringToFront, sendToBack);
        }

        public void ShowAnnotationStarting(string name, bool bringToFront = false, bool sendToBack = false)
        {
            ShowAnnotations(a => a.Name.StartsWith(name), bringToFront, sendToBack);
        }

        private void ShowAnnotations(Func<Annotation, bool> match, bool bringToFront, bool sendToBack)
        {
            // ToList copies the matches first, because the loop may remove and reinsert items in
            // the list it iterates.
            foreach (Annotation annotation in annotations.Where(match).ToList())
            {
                annotation.Visible = true;
                // Drawing order is list order: the end of the list is drawn last, on top, and the
                // start first, underneath.
                if (bringToFront || sendToBack)
                {
                    annotations.Remove(annotation);
                    // When both flags are set, bringToFront wins.
                    if (bringToFront)
                        annotations.Add(annotation);
                    else
                        annotations.Insert(0, annotation);
                }
            }
            RefreshGraphWithoutAxisChange();
        }

        public void HideAnnotation(string name)
        {
            HideAnnotations(a => a.Name == name);
        }

        public void HideAnnotationStarting(string name)
        {
            HideAnnotations(a => a.Name.StartsWith(name));
        }

        private void HideAnnotations(Func<Annotation, bool> match)
        {
            // Hiding keeps each annotation's position in the drawing order.
            foreach (Annotation annotation in annotations.Where(match))
                annotation.Visible = false;
            RefreshGraphWithoutAxisChange();
        }

        #endregion


        #region AxesUnitsMethods
        //This region includes the visible and initial ranges, the axes and their scales

        private double AxisFactor(int xAxisId)
        {
            // Axis id 1 means the second X axis, in first-axis units times X2Factor; any other id
            // means the first axis.
            return xAxisId == 1 ? X2Factor : 1;
        }

        public void GetGraphMinMaxScale(ref double minX, ref double maxX, ref double minY, ref double maxY, int xAxisId = 0)
        {
            // Example: view X 0..10 with X2Factor 100 gives 0..1000 for xAxisId 1.
            minX = viewXMin * AxisFactor(xAxisId);
            maxX = viewXMax * AxisFactor(xAxisId);
            minY = viewYMin;
            maxY = viewYMax;
        }

        /// <summary>
        /// The range that the last auto scaling gave
        /// </summary>
        public void GetInitialGraphScale(ref double xMin, ref double xMax, ref double yMin, ref double yMax)
        {
            xMin = initialXMin;
            xMax = initialXMax;
            yMin = initialYMin;
            yMax = initialYMax;
        }

        /// <summary>
        /// The range of the curves' Y values, or the visible Y range when there are none
        /// </summary>
        public void GetYValueScale(ref double minY, ref double maxY)
        {
            // Covers every point of every curve, whether or not it lies in the visible range.
            List<double> values = curves.SelectMany(k => k.Y).ToList();
            minY = values.Count > 0 ? values.Min() : viewYMin;
            maxY = values.Count > 0 ? values.Max() : viewYMax;
        }

        public void SetXAxesScale(double xMin, double xMax)
        {
            // Marks the graph as scaled, so later Draw calls keep this range; the X limits are not
            // applied here.
            isScaled = true;
            ShowRange(xMin, xMax, viewYMin, viewYMax);
        }

        public void SetYAxesScale(double yMin, double yMax)
        {
            isScaled = true;
            ShowRange(viewXMin, viewXMax, yMin, yMax);
        }

        /// <summary>
        /// Zoom and pan keep the visible X range inside these limits
        /// </summary>
        public void SetXAxesScaleLimits(double xMin, double xMax)
        {
            // The limits are applied at once to the current view through ShowInsideLimits.
            xLimitMin = xMin;
            xLimitMax = xMax;
            ShowInsideLimits(viewXMin, viewXMax, viewYMin, viewYMax);
        }

        public void SetScaleToDefault()
        {
            // Shows the auto-scaled range without applying the X limits.
            ShowRange(initialXMin, initialXMax, initialYMin, initialYMax);
        }

        /// <summary>
        /// Scales to the range of the data, widened to the desired aspect ratio when one is set
        /// </summary>
        public void ApplyAutoScale()
        {
            // All points of all curves, including curves cleared to empty arrays, which add
            // nothing.
            List<double> xs = curves.SelectMany(k => k.X).ToList(), ys = curves.SelectMany(k => k.Y).ToList();
            // With no points the initial range stays as before and isScaled stays false, so the
            // next Draw auto scales again.
            isScaled = xs.Count > 0;
            if (isScaled)
            {
                initialXMin = xs.Min();
                // A flat range is widened by one unit: X values all 5 give 5..6, because a zero
                // width would divide by zero in the pixel mapping.
                initialXMax = xs.Max() > initialXMin ? xs.Max() : initialXMin + 1;
                initialYMin = ys.Min();
                initialYMax = ys.Max() > initialYMin ? ys.Max() : initialYMin + 1;
            }
            // The aspect correction needs the data range in the view fields, because GetGraphShift
            // reads the view range.
            if (!double.IsNaN(DesiredAspectRatio))
            {
                double xShift = 0, yShift = 0;
                viewXMin = initialXMin;
                viewXMax = initialXMax;
                viewYMin = initialYMin;
                viewYMax = initialYMax;
                GetGraphShift(DesiredAspectRatio, ref xShift, ref yShift);
                // The shift is split evenly, so the data stays centred in the widened range.
                initialXMin -= xShift / 2;
                initialXMax += xShift / 2;
                initialYMin -= yShift / 2;
                initialYMax += yShift / 2;
            }
            // Shows the initial range, which recomputes tick steps and redraws axes and surface.
            SetScaleToDefault();
        }

        /// <summary>
        /// How much the visible X or Y range must widen so that the data shows with the given aspect ratio
        /// (pixels per X unit over pixels per Y unit)
        /// </summary>
        public void GetGraphShift(double AspectRation, ref double xShift, ref double yShift)
        {
            // Both shifts start at zero, and only one of them is set below.
            xShift = 0;
            yShift = 0;
            double width = surface.ActualWidth, height = surface.ActualHeight;
            // Before layout the surface has no size, so there is no shift.
            if (width <= 0 || height <= 0)
                return;
            double xPixelsPerUnit = width / (viewXMax - viewXMin), yPixelsPerUnit = height / (viewYMax - viewYMin);
            // Widens whichever axis has too many pixels per unit; shrinking is never asked for.
            if (xPixelsPerUnit / yPixelsPerUnit > AspectRation)
                xShift = width / (AspectRation * yPixelsPerUnit) - (viewXMax - viewXMin);
            else
                yShift = height * AspectRation / xPixelsPerUnit - (viewYMax - viewYMin);
        }

        /// <summary>
        /// Sets the units, with X2Factor = x2Max / x1Max
        /// </summary>
        public void SetAxes(double x1Max, string x1Unit, double x2Max, string x2Unit, string yUnit)
        {
            // The units go straight into the fields, so setting X2Factor next draws the axes once
            // with all of them.
            this.xUnit = x1Unit;
            this.x2Unit = x2Unit;
            this.yUnit = yUnit;
            // Example: x1Max 10 and x2Max 1000 give a factor of 100, so a first-axis 2 shows as
            // 200 on the second axis.
            X2Factor = x2Max / x1Max;
        }

        /// <summary>
        /// Sets the tick steps of both axes from their visible ranges
        /// </summary>
        public void SetAxesSteps()
        {
            // Each step is computed from the visible range alone, with no minimum pixel spacing
            // between ticks.
            xStep = NiceStep(viewXMax - viewXMin);
            yStep = NiceStep(viewYMax - viewYMin);
            DrawAxes();
        }

        /// <summary>
        /// 1, 2 or 5 times a power of ten, giving about eight ticks over the range
        /// </summary>
        private static double NiceStep(double range)
        {
            // The negated test also catches NaN, which fails every comparison, so an empty or
            // invalid range gets a step of 1.
            if (!(range > 0))
                return 1;
            // Example: range 37 gives raw 4.625, magnitude 1, normalized 4.625, so the step is 5;
            // range 0.9 gives raw 0.1125, magnitude 0.1, normalized 1.125, so the step is 0.1.
            double raw = range / 8, magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw))), normalized = raw / magnitude;
            // Normalized values from 7 up round to 10, the next power of ten.
            return (normalized < 1.5 ? 1 : normalized < 3 ? 2 : normalized < 7 ? 5 : 10) * magnitude;
        }

        private void ShowRange(double xMin, double xMax, double yMin, double yMax)
        {
            viewXMin = xMin;
            viewXMax = xMax;
            viewYMin = yMin;
            viewYMax = yMax;
            // The steps are set from the new range before the axes and surface are drawn with it.
            SetAxesSteps();
            RefreshGraphWithoutAxisChange();
        }

        private void ShowInsideLimits(double xMin, double xMax, double yMin, double yMax)
        {
            if (!double.IsNaN(xLimitMin))
            {
                // A range wider than the limits is cut to the limits' width.
                double width = Math.Min(xMax - xMin, xLimitMax - xLimitMin);
                // Example: limits 0..100 and a requested 90..120 give width 30 and xMin min(90,
                // 70) = 70, so 70..100 is shown; Y is never clamped.
                xMin = Math.Max(xLimitMin, Math.Min(xMin, xLimitMax - width));
                xMax = xMin + width;
            }
            ShowRange(xMin, xMax, yMin, yMax);
        }

        public void Refresh()
        {
            // Axes first, then the surface, both from the current view range.
            DrawAxes();
            RefreshGraphWithoutAxisChange();
        }

        private void DrawAxes()
        {
            // The axis canvases are always emptied, so an unsized surface leaves them blank.
            xAxis.Children.Clear();
            x2Axis.Children.Clear();
            yAxis.Children.Clear();
            // Visibility is set before the size check, so it follows the unit even while nothing
            // is drawn.
            x2Axis.Visibility = string.IsNullOrEmpty(X2Unit) ? Visibility.Collapsed : Visibility.Visible;
            double width = surface.ActualWidth;
            if (width <= 0 || surface.ActualHeight <= 0)
                return;
            // Each first-axis tick also labels the second axis at the same pixel, with its value
            // times X2Factor.
            foreach (double x in Ticks(viewXMin, viewXMax, xStep))
            {
                double pixel = ToPixelX(x);
                AddLine(xAxis, pixel, 0, pixel, 5, foregroundColor, 1);
                // G4 keeps at most four significant digits, so close ticks in a narrow range can
                // print the same label.
                AddText(xAxis, x.ToString("G4"), pixel + 2, 4, foregroundColor);
                AddText(x2Axis, (x * X2Factor).ToString("G4"), pixel + 2, 2, foregroundColor);
            }
            foreach (double y in Ticks(viewYMin, viewYMax, yStep))
            {
                double pixel = ToPixelY(y);
                AddLine(yAxis, yAxis.Width - 5, pixel, yAxis.Width, pixel, foregroundColor, 1);
                // Labels sit 8 pixels above the tick so their text is about centred on it.
                AddText(yAxis, y.ToString("G4"), 2, pixel - 8, foregroundColor);
            }
            // Unit texts go near the right end of the X axes; Math.Max keeps them on the canvas
            // when the surface is narrower than 50 pixels.
            AddText(xAxis, XUnit, Math.Max(0, width - 50), 15, foregroundColor);
            AddText(x2Axis, X2Unit, Math.Max(0, width - 50), 2, foregroundColor);
            AddText(yAxis, YUnit, 2, 0, foregroundColor);
        }

        private static IEnumerable<double> Ticks(double min, double max, double step)
        {
            // Ticks start at the first multiple of step not below min and are computed as i *
            // step, so errors do not build up; example min -0.25, max 1, step 0.5 gives 0, 0.5 and
            // 1.
            for (long i = (long)Math.Ceiling(min / step); i * step <= max; i++)
                yield return i * step;
        }

        #endregion


        #region MouseMove
        //This region includes zoom, pan, marker dragging and curve selection with the mouse

        public void EnableZoomX()
        {
            // The three modes replace each other; the last one chosen decides what a drag does.
            mouseMode = MouseMode.ZoomX;
        }

        public void EnableZoomXY()
        {
            mouseMode = MouseMode.ZoomXY;
        }

        public void EnablePan()
        {
            mouseMode = MouseMode.Pan;
        }

        /// <summary>
        /// Turns a position on the surface into data values of the given X axis
        /// </summary>
        public void GetMouseCoordinates(double eX, double eY, ref double xCoord, ref double yCoord, int xAxisId = 0)
        {
            // Y is inverted: pixel 0 is the top of the surface, which shows viewYMax.
            xCoord = ToDataX(eX) * AxisFactor(xAxisId);
            yCoord = ToDataY(eY);
        }

        private void Surface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both events are raised for every left press, before any hit testing.
            OnGraphMousedown(surface, e);
            OnStopAutoScalingRequestedByGraph(surface, e);
            Point position = e.GetPosition(surface);
            // The last added marker within HitDistance pixels along its own axis is grabbed; a
            // vertical marker spans the whole height, so only X is compared.
            draggedMarker = markers.LastOrDefault(m => Math.Abs(m.Vertical ? ToPixelX(m.Value) - position.X : ToPixelY(m.Value) - position.Y) <= HitDistance);
            // Curve selection is tried only when no marker was hit and selection was enabled.
            Curve clicked = draggedMarker == null && isSelectionEnabled ? CurveAt(position) : null;
            if (draggedMarker != null)
            {
                // Highlights the grabbed marker and unhighlights the others.
                ResetMarkersColor(draggedMarker.Name);
            }
            else if (clicked != null)
            {
                // The name stays selected even though the curve is later redrawn or replaced.
                selectedCurveName = clicked.Name;
                RefreshGraphWithoutAxisChange();
                OnSeriesSelection(surface, EventArgs.Empty);
            }
            else if (mouseMode != MouseMode.None)
            {
                // A drag starts only on empty surface and only when a mouse mode is set.
                dragStart = position;
            }
            // Captures the mouse so moves and the release still arrive when the pointer leaves the
            // surface.
            surface.CaptureMouse();
        }

        private void Surface_MouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(surface);
            // Only the left button is reported, and the position is cut to whole pixels for the
            // Windows Forms arguments.
            System.Windows.Forms.MouseButtons buttons = e.LeftButton == MouseButtonState.Pressed ? System.Windows.Forms.MouseButtons.Left : System.Windows.Forms.MouseButtons.None;
            OnMouseMove(surface, new System.Windows.Forms.MouseEventArgs(buttons, 0, (int)position.X, (int)position.Y, 0));

            if (draggedMarker != null)
            {
                // The marker follows the mouse in data units, with no clamping to the visible
                // range.
                draggedMarker.Value = draggedMarker.Vertical ? ToDataX(position.X) : ToDataY(position.Y);
                RefreshGraphWithoutAxisChange();
                OnMarkersDragging();
            }
            else if (dragStart.HasValue && mouseMode == MouseMode.Pan)
            {
                // dx and dy are start minus current in data units, so the data moves with the
                // mouse; dragStart then advances so each move applies only its own increment.
                double dx = ToDataX(dragStart.Value.X) - ToDataX(position.X), dy = ToDataY(dragStart.Value.Y) - ToDataY(position.Y);
                dragStart = position;
                // Panning keeps the width of both ranges, and the X limits still hold.
                ShowInsideLimits(viewXMin + dx, viewXMax + dx, viewYMin + dy, viewYMax + dy);
            }
            else if (dragStart.HasValue)
            {
                // Only the box is shown while dragging; the zoom happens on release.
                Rect box = ZoomBox(dragStart.Value, position);
                Canvas.SetLeft(zoomBox, box.X);
                Canvas.SetTop(zoomBox, box.Y);
                zoomBox.Width = box.Width;
                zoomBox.Height = box.Height;
                // Added once per drag; later moves only reposition it.
                if (!surface.Children.Contains(zoomBox))
                    surface.Children.Add(zoomBox);
            }
        }

        private void Surface_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Released first, whatever the drag was.
            surface.ReleaseMouseCapture();
            if (draggedMarker != null)
            {
                draggedMarker = null;
                // No marker stays highlighted after a drag.
                ResetMarkersColor();
            }
            else if (dragStart.HasValue && mouseMode != MouseMode.Pan)
            {
                Rect box = ZoomBox(dragStart.Value, e.GetPosition(surface));
                surface.Children.Remove(zoomBox);
                // Boxes of HitDistance pixels or less on either side are ignored, so a click does
                // not zoom.
                if (box.Width > HitDistance && box.Height > HitDistance)
                    ShowInsideLimits(ToDataX(box.Left), ToDataX(box.Right), ToDataY(box.Bottom), ToDataY(box.Top));
            }
            // Cleared on every release, which also ends a pan.
            dragStart = null;
        }

        /// <summary>
        /// The dragged rectangle; zooming on X spans the whole height
        /// </summary>
        private Rect ZoomBox(Point start, Point end)
        {
            // Rect built from two points takes their minimum and maximum, so a drag in any
            // direction gives a box with positive size.
            return mouseMode == MouseMode.ZoomX ? new Rect(new Point(start.X, 0), new Point(end.X, surface.ActualHeight)) : new Rect(start, end);
        }

        #endregion


        #region MarkersMethods
        //This region includes the vertical (X1, X2, ...) and horizontal (Y1, Y2) markers

        /// <summary>
        /// Adds a vertical marker in the middle of the visible range
        /// </summary>
        public void AddMarker()
        {
            // The name counts the vertical markers already there: with two of them the new one is
            // X3.
            markers.Add(new Marker { Name = "X" + (markers.Count(m => m.Vertical) + 1), Vertical = true, Value = (viewXMin + viewXMax) / 2 });
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Places two vertical and two horizontal markers at a third and two thirds of the range given, or of the visible range
        /// </summary>
        public void AddMarkers(int xAxisId = 0, double minGraphX = double.NaN, double maxGraphX = double.NaN, double minGraphY = double.NaN, double maxGraphY = double.NaN)
        {
            // Given X values are in the chosen axis's units and are divided by its factor back to
            // first-axis units.
            double x0 = double.IsNaN(minGraphX) ? viewXMin : minGraphX / AxisFactor(xAxisId);
            double x1 = double.IsNaN(maxGraphX) ? viewXMax : maxGraphX / AxisFactor(xAxisId);
            double y0 = double.IsNaN(minGraphY) ? viewYMin : minGraphY;
            double y1 = double.IsNaN(maxGraphY) ? viewYMax : maxGraphY;
            // Replaces every marker, including ones added with AddMarker.
            markers.Clear();
            // Example: a range of 0..9 places X1 at 3 and X2 at 6; Y1 and Y2 follow the same
            // thirds of the Y range.
            markers.Add(new Marker { Name = "X1", Vertical = true, Value = x0 + (x1 - x0) / 3 });
            markers.Add(new Marker { Name = "X2", Vertical = true, Value = x0 + 2 * (x1 - x0) / 3 });
            markers.Add(new Marker { Name = "Y1", Value = y0 + (y1 - y0) / 3 });
            markers.Add(new Marker { Name = "Y2", Value = y0 + 2 * (y1 - y0) / 3 });
            RefreshGraphWithoutAxisChange();
        }

        public void RemoveMarkers()
        {
            markers.Clear();
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Deletes the last marker added
        /// </summary>
        public void DeleteMarker()
        {
            // With no markers nothing is removed, but the surface is still redrawn.
            if (markers.Count > 0)
                markers.RemoveAt(markers.Count - 1);
            RefreshGraphWithoutAxisChange();
        }

        public bool GetMarkersLocation(ref double markerX1, ref double markerX2, ref double markerY1, ref double markerY2)
        {
            double[] xs = MarkerValues(true), ys = MarkerValues(false);
            // The outputs are left unchanged when fewer than two vertical or two horizontal
            // markers exist.
            if (xs.Length < 2 || ys.Length < 2)
                return false;
            // The first two of each kind in list order are returned, which for AddMarkers are X1,
            // X2, Y1 and Y2.
            markerX1 = xs[0];
            markerX2 = xs[1];
            markerY1 = ys[0];
            markerY2 = ys[1];
            return true;
        }

        private double[] MarkerValues(bool vertical)
        {
            return markers.Where(m => m.Vertical == vertical).Select(m => m.Value).ToArray();
        }

        /// <summary>
        /// The function gives the texts beside the markers, vertical ones first, from their X and Y values
        /// </summary>
        public void InitializeGetMarkerMessagesFunc(Func<double[], double[], string[]> getMarkerMessages)
        {
            this.getMarkerMessages = getMarkerMessages;
            // Redraws at once so the texts appear beside the current markers.
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Draws every marker in the elements' colour but the selected one
        /// </summary>
        public void ResetMarkersColor(string selectedMarker = null)
        {
            foreach (Marker marker in markers)
                marker.Highlighted = marker.Name == selectedMarker;
            RefreshGraphWithoutAxisChange();
        }

        private void DrawMarkers()
        {
            // The texts are computed once per redraw from the values in list order; a null result
            // is handled by the check before each text is drawn.
            string[] messages = getMarkerMessages != null && markers.Count > 0 ? getMarkerMessages(MarkerValues(true), MarkerValues(false)) : new string[0];
            double width = surface.ActualWidth, height = surface.ActualHeight;
            int index = 0;
            // OrderBy is stable, so vertical markers come first, each group in list order,
            // matching the order of the values passed to the message function.
            foreach (Marker marker in markers.OrderBy(m => !m.Vertical))
            {
                Color color = marker.Highlighted ? Colors.Orange : foregroundColor;
                double at = marker.Vertical ? ToPixelX(marker.Value) : ToPixelY(marker.Value);
                if (marker.Vertical)
                    AddLine(surface, at, 0, at, height, color, marker.Highlighted ? 2 : 1);
                else
                    AddLine(surface, 0, at, width, at, color, marker.Highlighted ? 2 : 1);
                if (messages != null && index < messages.Length)
                    AddText(surface, messages[index], marker.Vertical ? at + 3 : 3, marker.Vertical ? 3 + 14 * index : at - 16, color);
                index++;
            }
        }

        #endregion


        #region Histogram
        //This region includes the histogram grid, the histograms along X and Y and the density of points

        /// <summary>
        /// Counts the curves' points in each cell of the grid [column, row] laid over the visible range
        /// </summary>
        public void getHistogramGrid(ref double[,] grid)
        {
            // The array itself is filled, not replaced, so its size sets the grid's resolution.
            int columns = grid.GetLength(0), rows = grid.GetLength(1);
            // Zeroed first, so counts from an earlier call do not add up.
            Array.Clear(grid, 0, grid.Length);
            foreach (Curve curve in curves)
            {
                for (int i = 0; i < curve.X.Length; i++)
                {
                    // Example: 10 columns over view X 0..100 put x = 35 in column floor(3.5) = 3;
                    // a point exactly at viewXMax gives column 10 and is left out.
                    int column = (int)Math.Floor((curve.X[i] - viewXMin) / (viewXMax - viewXMin) * columns);
                    int row = (int)Math.Floor((curve.Y[i] - viewYMin) / (viewYMax - viewYMin) * rows);
                    // Points outside the visible range are not counted.
                    if (column >= 0 && column < columns && row >= 0 && row < rows)
                        grid[column, row]++;
                }
            }
        }

        /// <summary>
        /// Draws, along X, the sums of the grid's columns inside the markers
        /// </summary>
        public void UpdateXHistogram(double minX, double maxX, double minY, double maxY, double markerX1, double markerX2,
                                     double markerY1, double markery2, double[,] grid, int xAxisId = 0)
        {
            // minX..maxY describe the range the grid covers; the markers are compared with cell
            // centres in the same units.
            xHistogram = SumInsideMarkers(grid, true, minX, maxX, minY, maxY, markerX1, markerX2, markerY1, markery2, AxisFactor(xAxisId));
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Draws, along Y, the sums of the grid's rows inside the markers
        /// </summary>
        public void UpdateYHistogram(double minX, double maxX, double minY, double maxY, double markerX1, double markerX2,
                                     double markerY1, double markery2, double[,] grid, int xAxisId = 0)
        {
            yHistogram = SumInsideMarkers(grid, false, minX, maxX, minY, maxY, markerX1, markerX2, markerY1, markery2, AxisFactor(xAxisId));
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Sums the cells whose centres lie inside the markers, per column (along X) or per row:
        /// points of (cell centre on the first X axis or on Y, sum)
        /// </summary>
        private static List<Point> SumInsideMarkers(double[,] grid, bool alongX, double minX, double maxX, double minY, double maxY,
                                                    double markerX1, double markerX2, double markerY1, double markerY2, double factor)
        {
            int columns = grid.GetLength(0), rows = grid.GetLength(1);
            // Cell centres: minX 0, maxX 10 and 5 columns give 1, 3, 5, 7 and 9.
            double[] xs = Enumerable.Range(0, columns).Select(c => minX + (c + 0.5) * (maxX - minX) / columns).ToArray();
            double[] ys = Enumerable.Range(0, rows).Select(r => minY + (r + 0.5) * (maxY - minY) / rows).ToArray();
            double[] sums = new double[alongX ? columns : rows];
            // A cell counts only when its centre lies between both pairs of markers, in X and in
            // Y.
            for (int c = 0; c < columns; c++)
                for (int r = 0; r < rows; r++)
                    if (Between(xs[c], markerX1, markerX2) && Between(ys[r], markerY1, markerY2))
                        sums[alongX ? c : r] += grid[c, r];
            // Positions along X are divided by the factor back to first-axis units for drawing; Y
            // positions are not changed.
            return alongX ? xs.Select((x, i) => new Point(x / factor, sums[i])).ToList() : ys.Select((y, i) => new Point(y, sums[i])).ToList();
        }

        private static bool Between(double value, double a, double b)
        {
            // Inclusive at both ends, and the markers may come in either order.
            return value >= Math.Min(a, b) && value <= Math.Max(a, b);
        }

        /// <summary>
        /// Shows the grid [column, row] of the visible range, averaged over smoothingWindow cells, as a colour-graded image
        /// </summary>
        public void SetDensityOfPoints(int[,] densityOfPoints, int smoothingWindow)
        {
            // radius is half the window rounded down: a window of 5 averages a 5 by 5 block, and a
            // window of 0 or 1 only the cell itself.
            int columns = densityOfPoints.GetLength(0), rows = densityOfPoints.GetLength(1), radius = smoothingWindow / 2;
            double[,] smoothed = new double[columns, rows];
            double max = 0;
            for (int c = 0; c < columns; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    double sum = 0;
                    int count = 0;
                    // Near the edges the block is cut to the grid and count is only the cells
                    // used, so edge cells are averaged, not darkened.
                    for (int i = Math.Max(0, c - radius); i <= Math.Min(columns - 1, c + radius); i++)
                        for (int j = Math.Max(0, r - radius); j <= Math.Min(rows - 1, r + radius); j++, count++)
                            sum += densityOfPoints[i, j];
                    smoothed[c, r] = sum / count;
                    // max stays 0 only when every cell is 0, and then no pixel is divided by it
                    // below.
                    max = Math.Max(max, smoothed[c, r]);
                }
            }
            int[] pixels = new int[columns * rows];
            for (int c = 0; c < columns; c++)
                for (int r = 0; r < rows; r++)
                    if (smoothed[c, r] > 0)
                        pixels[(rows - 1 - r) * columns + c] = ToBgra(GradeColor(smoothed[c, r] / max));
            // Each Bgra32 pixel is 4 bytes, so a row's stride is columns * 4.
            densityImage = BitmapSource.Create(columns, rows, 96, 96, PixelFormats.Bgra32, null, pixels, columns * 4);
            // Ties the image to the range visible now, so later zooming and panning move and
            // stretch it with the data.
            densityArea = new Rect(new Point(viewXMin, viewYMin), new Point(viewXMax, viewYMax));
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Draws the density points along X (x, density) and along Y (y, density)
        /// </summary>
        public void SetDensityOfPoints(PointList DensityGraphPointsOfX, PointList DensityGraphPointsOfY)
        {
            densityPointsOfX = DensityGraphPointsOfX;
            densityPointsOfY = DensityGraphPointsOfY;
            RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// Draws (position, value) points along the bottom (X) or the left side (Y), the largest value a quarter of the surface
        /// </summary>
        private void DrawProfile(List<Point> profile, bool alongX, bool asBars, Color color)
        {
            // A null, empty or non-positive profile draws nothing.
            double max = profile == null || profile.Count == 0 ? 0 : profile.Max(p => p.Y), width = surface.ActualWidth, height = surface.ActualHeight;
            if (max <= 0)
                return;
            // Along X, values rise from the bottom edge at their X pixel; along Y, they reach in
            // from the left edge at their Y pixel, with the largest value at a quarter of the
            // surface.
            List<Point> points = profile.Select(p => alongX ? new Point(ToPixelX(p.X), height * (1 - ProfileShare * p.Y / max))
                                                           : new Point(width * ProfileShare * p.Y / max, ToPixelY(p.X))).ToList();
            if (!asBars)
            {
                AddPolyline(surface, points, color, 1);
                return;
            }
            // The bar width is the pixel spacing of the first two points, at least one pixel,
            // which fits evenly spaced profiles.
            double barWidth = points.Count > 1 ? Math.Max(1, alongX ? Math.Abs(points[1].X - points[0].X) : Math.Abs(points[1].Y - points[0].Y)) : 1;
            foreach (Point p in points)
                AddLine(surface, alongX ? p.X : 0, alongX ? height : p.Y, p.X, p.Y, color, barWidth);
        }

        #endregion


        #region General Events
        //This region includes drawing, colours and the overview

        public void SetBorderColorAndThickness(Color color, double Borderthickness)
        {
            border.BorderBrush = new SolidColorBrush(color);
            // The same thickness is used on all four sides.
            border.BorderThickness = new Thickness(Borderthickness);
        }

        /// <summary>
        /// Sets the background and the colour of the axes, texts and markers
        /// </summary>
        public void SetGraphColor(System.Drawing.Color graphBackgroundColor, System.Drawing.Color graphElementsColor)
        {
            // The System.Drawing colour is copied channel by channel into a WPF colour, alpha
            // included.
            Background = new SolidColorBrush(Color.FromArgb(graphBackgroundColor.A, graphBackgroundColor.R, graphBackgroundColor.G, graphBackgroundColor.B));
            // The surface gets the same brush, so the plot area matches the control's background.
            surface.Background = Background;
            foregroundColor = Color.FromArgb(graphElementsColor.A, graphElementsColor.R, graphElementsColor.G, graphElementsColor.B);
            title.Foreground = new SolidColorBrush(foregroundColor);
            // The zoom box outline shares the title's brush, so it takes the elements' colour.
            zoomBox.Stroke = title.Foreground;
            // Axes and markers use the foreground colour, so both are redrawn.
            Refresh();
        }

        /// <summary>
        /// Shows or hides a strip of the whole data under the graph, with the visible range marked
        /// </summary>
        public void ChangeOverviewVisibility(bool isVisible)
        {
            overview.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            // Redraws the strip at once, or clears it when it is hidden.
            DrawOverview();
        }

        /// <summary>
        /// Redraws the surface in the visible range that the axes show
        /// </summary>
        public void RefreshGraphWithoutAxisChange()
        {
            // Cleared before the size check, so an unsized surface shows nothing.
            surface.Children.Clear();
            if (surface.ActualWidth < 1 || surface.ActualHeight < 1)
                return;
            // The drawing order sets the layering: density image at the back, then curves, visible
            // annotations, histograms, density profiles and markers on top.
            if (densityImage != null)
            {
                // densityArea holds data Y as Rect's Top (low) and Bottom (high), so its Bottom
                // maps to the upper pixel edge and its Top to the lower one.
                Rect area = new Rect(new Point(ToPixelX(densityArea.Left), ToPixelY(densityArea.Bottom)), new Point(ToPixelX(densityArea.Right), ToPixelY(densityArea.Top)));
                AddImage(surface, densityImage, area);
            }
            foreach (Curve curve in curves)
                DrawCurve(curve);
            foreach (Annotation annotation in annotations.Where(a => a.Visible))
                DrawAnnotation(annotation);
            DrawProfile(xHistogram, true, true, foregroundColor);
            DrawProfile(yHistogram, false, true, foregroundColor);
            DrawProfile(densityPointsOfX, true, false, Colors.Orange);
            DrawProfile(densityPointsOfY, false, false, Colors.Orange);
            DrawMarkers();
            DrawOverview();
        }

        private void DrawCurve(Curve curve)
        {
            // The selected curve is drawn three pixels thick; the others one.
            double thickness = curve.Name == selectedCurveName ? 3 : 1;
            switch (curve.Type)
            {
                case InitialGraphType.LineSeries:
                    AddPolyline(surface, PixelPoints(curve.X, curve.Y), curve.Color, thickness);
                    break;
                case InitialGraphType.Histogram:
                    List<Point> points = PixelPoints(curve.X, curve.Y);
                    // Bars are 90% of the pixel gap between the first two points, at least one
                    // pixel, which fits evenly spaced X values.
                    double barWidth = points.Count > 1 ? Math.Max(1, 0.9 * Math.Abs(points[1].X - points[0].X)) : 1;
                    // Bars start at the pixel of Y = 0, kept inside the surface, so when zero is
                    // out of view they start at the nearer edge.
                    double baseline = Math.Max(0, Math.Min(surface.ActualHeight, ToPixelY(0)));
                    foreach (Point p in points)
                        AddLine(surface, p.X, baseline, p.X, p.Y, curve.Color, barWidth);
                    break;
                default:
                    // Every other type is drawn as a point image, colour-graded only for
                    // SmoothedColorDensitySeries.
                    DrawPoints(curve, curve.Type == InitialGraphType.SmoothedColorDensitySeries);
                    break;
            }
        }

        /// <summary>
        /// Draws the points as an image: scatter points in the curve's colour, or graded by how many points share a pixel
        /// </summary>
        private void DrawPoints(Curve curve, bool graded)
        {
            // Graded points fill a single pixel so overlapping counts stay apart; scatter points
            // fill a 2 by 2 block to be visible.
            int width = (int)surface.ActualWidth, height = (int)surface.ActualHeight, size = graded ? 1 : 2;
            int[] counts = new int[width * height];
            for (int i = 0; i < curve.X.Length; i++)
            {
                // Pixels outside the surface are skipped by the bounds check below, so points out
                // of view add nothing.
                int column = (int)Math.Floor(ToPixelX(curve.X[i])), row = (int)Math.Floor(ToPixelY(curve.Y[i]));
                for (int c = column; c < column + size; c++)
                    for (int r = row; r < row + size; r++)
                        if (c >= 0 && c < width && r >= 0 && r < height)
                            counts[r * width + c]++;
            }
            // When no point falls on the surface, max is 0, but every count is then 0 and takes
            // the transparent branch, so nothing is divided by it.
            double max = counts.Max();
            // Example: with a maximum of 10 points on one pixel, a pixel with 5 gets fraction 0.5,
            // which GradeColor maps to lime.
            int[] pixels = counts.Select(n => n == 0 ? 0 : ToBgra(graded ? GradeColor(n / max) : curve.Color)).ToArray();
            // The image covers exactly the surface, one bitmap pixel per surface pixel.
            AddImage(surface, BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4), new Rect(0, 0, width, height));
        }

        private void DrawAnnotation(Annotation annotation)
        {
            List<Point> points = PixelPoints(annotation.X, annotation.Y);
            if (points.Count == 0)
                return;
            Color color = annotation.Color;
            // Alpha 80 of 255 lets what is drawn underneath show through the fill.
            Brush fill = annotation.Fill ? new SolidColorBrush(Color.FromArgb(80, color.R, color.G, color.B)) : null;
            switch (annotation.Type)
            {
                case AnnotationType.LineAnnotation:
                    // Only the first and last points are used; any points between them are
                    // ignored.
                    AddLine(surface, points[0].X, points[0].Y, points.Last().X, points.Last().Y, color, 1);
                    break;
                case AnnotationType.LineAndBoxAnnotation:
                    // The box has the first and last points as opposite corners, and its diagonal
                    // is drawn over it.
                    Rect box = new Rect(points[0], points.Last());
                    AddShape(surface, new Rectangle { Width = box.Width, Height = box.Height, Fill = fill }, box.X, box.Y, color);
                    AddLine(surface, points[0].X, points[0].Y, points.Last().X, points.Last().Y, color, 1);
                    break;
                case AnnotationType.LineSeries:
                    if (fill == null)
                        AddPolyline(surface, points, color, 1);
                    else
                        AddShape(surface, new Polygon { Points = new PointCollection(points), Fill = fill }, 0, 0, color);
                    break;
                case AnnotationType.ScatterSeries:
                    foreach (Point p in points)
                        AddShape(surface, new Rectangle { Width = 4, Height = 4, Fill = new SolidColorBrush(color) }, p.X - 2, p.Y - 2, color);
                    break;
            }
        }

        private void DrawOverview()
        {
            overview.Children.Clear();
            double width = overview.ActualWidth, height = overview.ActualHeight;
            // A hidden or unsized strip is only cleared.
            if (overview.Visibility != Visibility.Visible || width <= 0 || height <= 0)
                return;
            // The strip maps the auto-scaled initial range, not the current view, onto its own
            // size, with Y inverted.
            Func<double, double, Point> toOverview = (x, y) => new Point((x - initialXMin) / (initialXMax - initialXMin) * width, (initialYMax - y) / (initialYMax - initialYMin) * height);
            foreach (Curve curve in curves)
            {
                // Curves are thinned to about 2000 points: 10,000 points give step 5 and 2000
                // points; any remainder past the last whole step is not drawn.
                int step = Math.Max(1, curve.X.Length / 2000);
                AddPolyline(overview, Enumerable.Range(0, curve.X.Length / step).Select(i => toOverview(curve.X[i * step], curve.Y[i * step])), curve.Color, 1);
            }
            // The visible X range is marked as a translucent band at alpha 60, at least one pixel
            // wide.
            double left = toOverview(viewXMin, 0).X, right = toOverview(viewXMax, 0).X;
            Rectangle visible = new Rectangle { Width = Math.Max(1, right - left), Height = height, Fill = new SolidColorBrush(Color.FromArgb(60, foregroundColor.R, foregroundColor.G, foregroundColor.B)) };
            AddShape(overview, visible, left, 0, foregroundColor);
        }

        #endregion


        #region Drawing helpers
        //This region includes the mapping between data and pixels and the elements added to the canvases

        private double ToPixelX(double x)
        {
            // Example: view X 0..10 on a 500 pixel surface maps x = 2 to 100 pixels, and
            // ToDataX(100) gives 2 back.
            return (x - viewXMin) / (viewXMax - viewXMin) * surface.ActualWidth;
        }

        private double ToPixelY(double y)
        {
            // Y is inverted: viewYMax maps to pixel 0 at the top and viewYMin to the surface
            // height.
            return (viewYMax - y) / (viewYMax - viewYMin) * surface.ActualHeight;
        }

        private double ToDataX(double pixel)
        {
            return viewXMin + pixel / surface.ActualWidth * (viewXMax - viewXMin);
        }

        private double ToDataY(double pixel)
        {
            return viewYMax - pixel / surface.ActualHeight * (viewYMax - viewYMin);
        }

        private List<Point> PixelPoints(double[] x, double[] y)
        {
            // Each x is paired with the y at the same index, so y must be at least as long as x.
            return x.Select((value, i) => new Point(ToPixelX(value), ToPixelY(y[i]))).ToList();
        }

        /// <summary>
        /// Blue through cyan, green and yellow to red as the fraction goes from 0 to 1
        /// </summary>
        private static Color GradeColor(double fraction)
        {
            // The fraction is clamped to 0..1 and scaled to a position between the stops, 0 to 4
            // for five stops.
            double position = Math.Max(0, Math.Min(1, fraction)) * (Grades.Length - 1);
            // Capping the index at the next-to-last stop lets a fraction of 1 use the last pair
            // with t = 1, giving pure red.
            int index = Math.Min((int)position, Grades.Length - 2);
            double t = position - index;
            Color a = Grades[index], b = Grades[index + 1];
            // Example: fraction 0.6 gives position 2.4, between lime and yellow with t = 0.4, so
            // red is 255 * 0.4 = 102, green 255 and blue 0.
            return Color.FromRgb((byte)(a.R + (b.R - a.R) * t), (byte)(a.G + (b.G - a.G) * t), (byte)(a.B + (b.B - a.B) * t));
        }

        private static int ToBgra(Color color)
        {
            // Packs the colour with blue in the lowest byte, the byte order Bgra32 expects in
            // memory; colours from FromRgb are opaque, with alpha 255.
            return color.A << 24 | color.R << 16 | color.G << 8 | color.B;
        }

        private static void AddShape(Canvas canvas, Shape shape, double left, double top, Color stroke)
        {
            // Every shape gets its stroke colour here; fills and thickness are set by the callers.
            shape.Stroke = new SolidColorBrush(stroke);
            Canvas.SetLeft(shape, left);
            Canvas.SetTop(shape, top);
            canvas.Children.Add(shape);
        }

        private static void AddLine(Canvas canvas, double x1, double y1, double x2, double y2, Color color, double thickness)
        {
            // Lines and polylines sit at the canvas origin and carry absolute pixel coordinates in
            // their points.
            AddShape(canvas, new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, StrokeThickness = thickness }, 0, 0, color);
        }

        private static void AddPolyline(Canvas canvas, IEnumerable<Point> points, Color color, double thickness)
        {
            AddShape(canvas, new Polyline { Points = new PointCollection(points), StrokeThickness = thickness }, 0, 0, color);
        }

        private static void AddText(Canvas canvas, string text, double left, double top, Color color)
        {
            // Axis texts, unit labels and marker messages all use this 11-point size.
            TextBlock block = new TextBlock { Text = text, Foreground = new SolidColorBrush(color), FontSize = 11 };
            Canvas.SetLeft(block, left);
            Canvas.SetTop(block, top);
            canvas.Children.Add(block);
        }

        private static void AddImage(Canvas canvas, ImageSource source, Rect area)
        {
            // Stretch.Fill scales the bitmap to the given area, so a density grid of any size
            // covers its data rectangle.
            Image image = new Image { Source = source, Width = area.Width, Height = area.Height, Stretch = Stretch.Fill };
            Canvas.SetLeft(image, area.X);
            Canvas.SetTop(image, area.Y);
            canvas.Children.Add(image);
        }

        #endregion
    }
}
