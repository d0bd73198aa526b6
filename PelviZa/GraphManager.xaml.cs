using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections;


namespace PelviZa
{
    public partial class GraphManager : UserControl
    {
        /// <summary>
        /// List order decides placement: graphs[0] goes to grid1, graphs[1] to grid2, graphs[2] to
        /// grid3 and graphs[3] to grid4.
        /// </summary>
        private List<IGraph> graphs = new List<IGraph>();
        /// <summary>
        /// Title of the last added or clicked graph; empty until then.
        /// </summary>
        public string selectedGraph = "";
        /// <summary>
        /// Title of the last graph with curves that the mouse moved over, set in G_MouseMove.
        /// </summary>
        public string tempGraph = "";


        #region GeneralEventHandlers
        //This region includes the general event handlers

        /// <summary>
        /// This is the event handler which is implemented when a graph gets splitted
        /// </summary>
        public event EventHandler GridSplitterDrag;

        /// <summary>
        /// Always raises with null sender and arguments, whatever was passed in.
        /// </summary>
        public void OnGridSplitterDrag(System.Object sender, System.EventArgs e)
        {
            if (GridSplitterDrag != null)
            {
                GridSplitterDrag(null, null);
            }
        }

        /// <summary>
        /// The splitter's sender and arguments are dropped here.
        /// </summary>
        private void G_DragCompleted(object sender, EventArgs e)
        {
            OnGridSplitterDrag(null, null);
        }

        /// <summary>
        /// This event handler is calling wherever a graph effect needs to stop autoscaling
        /// </summary>
        public event EventHandler StopAutoScalingRequestedByGraph;

        /// <summary>
        /// Passes sender and arguments through unchanged, so handlers receive the graph's sender.
        /// </summary>
        public void OnStopAutoScalingRequestedByGraph(System.Object sender, System.EventArgs e)
        {
            if ((StopAutoScalingRequestedByGraph != null))
            {
                StopAutoScalingRequestedByGraph(sender, e);
            }
        }

        /// <summary>
        /// This event handler is calling wherever a left click or right click graph happened
        /// </summary>
        public event EventHandler GraphMousedown;

        /// <summary>
        /// Passes the clicked surface on as sender.
        /// </summary>
        public void OnGraphMousedown(System.Object sender, System.EventArgs e)
        {
            if (GraphMousedown != null)
            {
                GraphMousedown(sender, e);
            }
        }

        /// <summary>
        /// This event handler is calling wherever a graph mousemove happened
        /// </summary>
        public event System.Windows.Forms.MouseEventHandler GraphMouseMove;

        public void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (GraphMouseMove != null)
            {
                GraphMouseMove(sender, e);
            }
        }

        /// <summary>
        /// This event handler is calling when the markers drag completed
        /// </summary>
        public event EventHandler MarkersDrag;

        /// <summary>
        /// Raised with null sender and arguments, so handlers cannot tell which graph was dragged.
        /// </summary>
        public void OnMarkersDragging()
        {
            if (MarkersDrag != null)
            {
                MarkersDrag(null, null);
            }
        }
        /// <summary>
        /// This event handler is calling when the a series selection happened
        /// </summary>
        public event EventHandler SeriesSelection;

        /// <summary>
        /// Raised with null sender and arguments, so handlers cannot tell which graph raised it.
        /// </summary>
        public void OnSeriesSelection()
        {
            if (SeriesSelection != null)
            {
                SeriesSelection(null, null);
            }
        }
        #endregion


        #region EstablishingParameters
        //This region includes the functions required to initialize a graph manager

        public GraphManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adding a graph if it's not in the graph list
        /// </summary>
        public void AddGraph(string name, string xUnit, string yUnit, string x2Unit, double x2Factor, 
                                        bool isColorGraded, bool isPeriodic, bool lightTheme, double desiredAspectRatio=double.NaN)
        {
            // Every graph whose name matches is removed first, so AddGraph replaces a graph
            // instead of duplicating it. The replacement is appended at the end and may land in a
            // different host.
            this.RemoveGraph(name);
            IGraph newGraph = GraphFactory.GetNewGraph(name, xUnit, yUnit, x2Unit, x2Factor, isColorGraded, isPeriodic, lightTheme, desiredAspectRatio);
            graphs.Add(newGraph);
            // Layout runs before the handlers are attached. MarkersDrag is not attached here but
            // in AddMarkers.
            this.AdjustGraphsPositions();

            newGraph.StopAutoScalingRequestedByGraph += G_StopAutoScalingRequestedByGraph;
            newGraph.GraphMousedown += G_MouseDown;
            newGraph.GraphMouseMove += G_MouseMove;
            newGraph.SeriesSelection += G_SeriesSelection;
            // The new graph becomes selectedGraph under the name exactly as passed, without the
            // yellow border G_MouseDown gives.
            selectedGraph = name;
        }

        //This method calls a graph's StopAutoScalingRequestedByGraph event wherever requested
        private void G_StopAutoScalingRequestedByGraph(object sender, EventArgs e)
        {
            OnStopAutoScalingRequestedByGraph(sender, e);
        }


        //This method calls a graph's MouseDown event wherever requested
        private void G_MouseDown(object sender, EventArgs e)
        {
            for (int i = 0; i < graphs.Count; i++)
            {
                // The sender is matched to its graph by comparing its hash code with each graph's
                // surface hash code. Every graph is visited so only the clicked one keeps the
                // yellow border. If several matched, the last one becomes selectedGraph.
                if (graphs[i].GetSurfaceHashCode() == sender.GetHashCode())
                {
                    selectedGraph = graphs[i].GraphTitle;
                    graphs[i].SetBorderColorAndThickness(System.Windows.Media.Colors.Yellow, 1.0);
                }
                else
                    graphs[i].SetBorderColorAndThickness(System.Windows.Media.Colors.Black, 0.0);
            }
            // Raised after selectedGraph is updated, so handlers already see the clicked graph.
            OnGraphMousedown(sender, e);          
        }



        /// <summary>
        /// This method adjust Graphs Positions after successfully adding one or more graph
        /// </summary>
        public void AdjustGraphsPositions()
        {
            // A WPF element can have only one parent, so all four hosts are emptied before the
            // graphs are re-added in their current list order. Otherwise moving a graph into
            // another host would throw.
            grid1.Children.Clear();
            grid2.Children.Clear();
            grid3.Children.Clear();
            grid4.Children.Clear();
            switch (graphs.Count)
            {
                // Each case sets every span and visibility, because the previous layout may have
                // left other values.
                case 1:
                    // One graph: grid1 spans three rows and gridA three columns, while every other
                    // host and splitter is hidden.
                    grid1.Children.Add((UIElement)graphs[0]);
                    this.grid1.Visibility = System.Windows.Visibility.Visible;
                    this.grid1.SetValue(Grid.RowSpanProperty, 3);
                    this.grid2.Visibility = System.Windows.Visibility.Hidden;
                    this.grid2.SetValue(Grid.RowSpanProperty, 1);
                    this.grid3.Visibility = System.Windows.Visibility.Hidden;
                    this.grid3.SetValue(Grid.RowSpanProperty, 1);
                    this.grid4.Visibility = System.Windows.Visibility.Hidden;
                    this.grid4.SetValue(Grid.RowSpanProperty, 1);
                    this.gridA.Visibility = System.Windows.Visibility.Visible;
                    this.gridA.SetValue(Grid.ColumnSpanProperty, 3);
                    this.gridB.Visibility = System.Windows.Visibility.Hidden;
                    this.gridB.SetValue(Grid.ColumnSpanProperty, 1);
                    this.spltVertical.Visibility = System.Windows.Visibility.Hidden;
                    this.spltHorizontalA.Visibility = System.Windows.Visibility.Hidden;
                    this.spltHorizontalB.Visibility = System.Windows.Visibility.Hidden;
                    break;
                // Two graphs: grid1 and grid2 both span three rows and only spltVertical is shown.
                case 2:
                    grid1.Children.Add((UIElement)graphs[0]);
                    grid2.Children.Add((UIElement)graphs[1]);
                    this.grid1.Visibility = System.Windows.Visibility.Visible;
                    this.grid1.SetValue(Grid.RowSpanProperty, 3);
                    this.grid2.Visibility = System.Windows.Visibility.Visible;
                    this.grid2.SetValue(Grid.RowSpanProperty, 3);
                    this.grid3.Visibility = System.Windows.Visibility.Hidden;
                    this.grid3.SetValue(Grid.RowSpanProperty, 1);
                    this.grid4.Visibility = System.Windows.Visibility.Hidden;
                    this.grid4.SetValue(Grid.RowSpanProperty, 1);
                    this.gridA.Visibility = System.Windows.Visibility.Visible;
                    this.gridA.SetValue(Grid.ColumnSpanProperty, 1);
                    this.gridB.Visibility = System.Windows.Visibility.Visible;
                    this.gridB.SetValue(Grid.ColumnSpanProperty, 1);
                    this.spltVertical.Visibility = System.Windows.Visibility.Visible;
                    this.spltHorizontalA.Visibility = System.Windows.Visibility.Hidden;
                    this.spltHorizontalB.Visibility = System.Windows.Visibility.Hidden;
                    break;
                // Three graphs: graphs[1] keeps a row span of 3, while graphs[0] and graphs[2]
                // take one row each and spltHorizontalA is shown.
                case 3:
                    grid1.Children.Add((UIElement)graphs[0]);
                    grid2.Children.Add((UIElement)graphs[1]);
                    grid3.Children.Add((UIElement)graphs[2]);
                    this.grid1.Visibility = System.Windows.Visibility.Visible;
                    this.grid1.SetValue(Grid.RowSpanProperty, 1);
                    this.grid2.Visibility = System.Windows.Visibility.Visible;
                    this.grid2.SetValue(Grid.RowSpanProperty, 3);
                    this.grid3.Visibility = System.Windows.Visibility.Visible;
                    this.grid3.SetValue(Grid.RowSpanProperty, 1);
                    this.grid4.Visibility = System.Windows.Visibility.Hidden;
                    this.grid4.SetValue(Grid.RowSpanProperty, 1);
                    this.gridA.Visibility = System.Windows.Visibility.Visible;
                    this.gridA.SetValue(Grid.ColumnSpanProperty, 1);
                    this.gridB.Visibility = System.Windows.Visibility.Visible;
                    this.gridB.SetValue(Grid.ColumnSpanProperty, 1);
                    this.spltVertical.Visibility = System.Windows.Visibility.Visible;
                    this.spltHorizontalA.Visibility = System.Windows.Visibility.Visible;
                    this.spltHorizontalB.Visibility = System.Windows.Visibility.Hidden;
                    break;
                // Four graphs: every host spans one row and all three splitters are shown.
                case 4:
                    grid1.Children.Add((UIElement)graphs[0]);
                    grid2.Children.Add((UIElement)graphs[1]);
                    grid3.Children.Add((UIElement)graphs[2]);
                    grid4.Children.Add((UIElement)graphs[3]);
                    this.grid1.Visibility = System.Windows.Visibility.Visible;
                    this.grid1.SetValue(Grid.RowSpanProperty, 1);
                    this.grid2.Visibility = System.Windows.Visibility.Visible;
                    this.grid2.SetValue(Grid.RowSpanProperty, 1);
                    this.grid3.Visibility = System.Windows.Visibility.Visible;
                    this.grid3.SetValue(Grid.RowSpanProperty, 1);
                    this.grid4.Visibility = System.Windows.Visibility.Visible;
                    this.grid4.SetValue(Grid.RowSpanProperty, 1);
                    this.gridA.Visibility = System.Windows.Visibility.Visible;
                    this.gridA.SetValue(Grid.ColumnSpanProperty, 1);
                    this.gridB.Visibility = System.Windows.Visibility.Visible;
                    this.gridB.SetValue(Grid.ColumnSpanProperty, 1);
                    this.spltVertical.Visibility = System.Windows.Visibility.Visible;
                    this.spltHorizontalA.Visibility = System.Windows.Visibility.Visible;
                    this.spltHorizontalB.Visibility = System.Windows.Visibility.Visible;
                    break;
                // With no graphs, or with more than four, nothing is placed and every host and
                // splitter is hidden. The graphs stay in the list, so adding a fifth graph hides
                // all of them.
                default:
                    this.grid1.Visibility = System.Windows.Visibility.Hidden;
                    this.grid1.SetValue(Grid.RowSpanProperty, 1);
                    this.grid2.Visibility = System.Windows.Visibility.Hidden;
                    this.grid2.SetValue(Grid.RowSpanProperty, 1);
                    this.grid3.Visibility = System.Windows.Visibility.Hidden;
                    this.grid3.SetValue(Grid.RowSpanProperty, 1);
                    this.grid4.Visibility = System.Windows.Visibility.Hidden;
                    this.grid4.SetValue(Grid.RowSpanProperty, 1);
                    this.gridA.Visibility = System.Windows.Visibility.Hidden;
                    this.gridA.SetValue(Grid.ColumnSpanProperty, 1);
                    this.gridB.Visibility = System.Windows.Visibility.Hidden;
                    this.gridB.SetValue(Grid.ColumnSpanProperty, 1);
                    this.spltVertical.Visibility = System.Windows.Visibility.Hidden;
                    this.spltHorizontalA.Visibility = System.Windows.Visibility.Hidden;
                    this.spltHorizontalB.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// This method returns a collection of graphs which are matching with the given name parameter
        /// </summary>
        private IEnumerable<IGraph> GetGraphsByName(String name)
        {
            // graphs.ToList() runs when the query is built, so the result walks a copy of the list
            // and callers may add or remove graphs while enumerating it. The where filter itself
            // stays lazy. Null entries are skipped, and both titles go through
            // IgnoreCase_Underscores before comparing.
            IEnumerable<IGraph> foundGraphs = from g in graphs.ToList() where g != null && g.GraphTitle.IgnoreCase_Underscores() == name.IgnoreCase_Underscores() select g;
            return foundGraphs;
        }

        /// <summary>
        /// This method checks if there is a graph with the given name
        /// </summary>
        public bool HasGraph(string name)
        {
            return GetGraphsByName(name).Count() > 0;
        }

        /// <summary>
        /// This method removes the graph with the given name, and if it has to be redrawn, it redraws.
        /// </summary>
        public void RemoveGraph(string name, bool redraw=false)
        {
            // All matches are removed. AddGraph passes redraw as false because it lays out right
            // afterwards.
            foreach (IGraph g in GetGraphsByName(name).ToList())
            {
                graphs.Remove(g);
            }
            if (redraw)
                AdjustGraphsPositions();
        }

        #endregion


        #region GraphMethods
        //This region includes method which drawing Graphs operation

        /// <summary>
        /// This method draws a graph with the given name and parameters
        /// </summary>
        public void Draw(string name, string curveName, double[] x, double[] y, InitialGraphType initialGraphType, Color? c = null)
        {
            // Applies to every matching graph; an unknown name does nothing.
            foreach (IGraph g in GetGraphsByName(name))
                g.Draw(curveName, x, y, initialGraphType, c);
        }


        /// <summary>
        /// This method draws the given graph based on the given annotation parameters
        /// </summary>
        public void AddAnnotation(string graphName, string curveName, AnnotationType AnnotationType, System.Windows.Media.Color color, bool fillArea, double[] x, double[] y)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.AddAnnotation(curveName, AnnotationType, color, fillArea, x, y);
        }

        public void AddColoringAnnotation(string graphName, List<string> curvesName, List<SortedDictionary<double, double>> curvesValue, List<System.Windows.Media.Color> colors)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.AddColoringAnnotation(curvesName, curvesValue, colors);
        }

        /// <summary>
        /// This method shows the annotation if there are any graphs exsit
        /// </summary>
        public void ShowAnnotation(string graphName, string curveName, bool bringToFront = true, bool sendToBack = false)
        {
            if (graphs.Count != 0)
            {
                foreach (IGraph g in GetGraphsByName(graphName))
                    g.ShowAnnotation(curveName, bringToFront, sendToBack);
            }
        }

        /// <summary>
        /// This method shows the starting annotation (, if it's available at the specified graph object)
        /// </summary>
        /// <param name="graphName"></param>
        /// <param name="curveName"></param>
        public void ShowAnnotationStarting(string graphName, string curveName, bool bringToFront = false, bool sendToBack = false)
        {
            if (graphs.Count != 0)
            {
                foreach (IGraph g in GetGraphsByName(graphName))
                    g.ShowAnnotationStarting(curveName, bringToFront, sendToBack);
            }
        }


        /// <summary>
        /// This method hides the annotation if there are any graph present
        /// </summary>
        public void HideAnnotation(string graphName, string curveName)
        {
            if (graphs.Count != 0)
            {
                List<IGraph> foundGraph = GetGraphsByName(graphName).ToList();
                for (int i = 0; i < foundGraph.Count; i++)
                    foundGraph[i].HideAnnotation(curveName);
            }
        }


        /// <summary>
        /// This method hides the annotation starting if it is available at the specified graph object
        /// </summary>
        /// <param name="graphName"></param>
        /// <param name="curveName"></param>
        public void HideAnnotationStarting(string graphName, string curveName)
        {
            List<IGraph> foundGraph = GetGraphsByName(graphName).ToList();
            for (int i = 0; i < foundGraph.Count; i++)
            {
                foundGraph[i].HideAnnotationStarting(curveName);
            }
        }


        /// <summary>
        /// This method assigns the minimum and maximum of the two axes of graph to the given variables
        /// </summary>
        public void GetGraphMinMaxScale(string graphName, ref double minX, ref double maxX, ref double minY, ref double maxY, int xAxisId = 0)
        {
            // The graph must exist, since FirstOrDefault yields null for an unknown name and the
            // call then throws. Only the first match is read.
            IGraph foundGraph = GetGraphsByName(graphName).FirstOrDefault();
            foundGraph.GetGraphMinMaxScale(ref minX, ref maxX, ref minY, ref maxY, xAxisId);
        }

        /// <summary>
        /// This method assigns the minimum and maximum of the y axis of the graph to the given variables
        /// </summary>
        /// <param name="graphName"></param>
        /// <param name="minY"></param>
        /// <param name="maxY"></param>
        public void GetYValueScale(string graphName, ref double minY, ref double maxY)
        {
            // The graph must exist, as in GetGraphMinMaxScale.
            IGraph foundGraph = GetGraphsByName(graphName).FirstOrDefault();
            foundGraph.GetYValueScale(ref minY, ref maxY);
        }

        /// <summary>
        /// This method clears the graph list
        /// </summary>
        public void ClearGraphList()
        {
            // This does not re-layout. The grids keep showing the old graphs until
            // AdjustGraphsPositions runs.
            graphs.Clear();
        }

        /// <summary>
        /// This method clears the curve with the entered name in the given graph
        /// </summary>
        public void ClearCurve(string graphName, string curveName)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.Clear(curveName);
        }

        /// <summary>
        /// This method refresh the graph
        /// </summary>
        public void Refresh()
        {
            for (int i = 0; i < graphs.Count; i++)
                graphs[i].Refresh();
        }

        #endregion


        #region MarkersMethods
        //This region will include methods to handel graph's vertical markers

        /// <summary>
        /// This method initializes the /GetMarkerMessages/ delegate which is used for Message generation of the graph markers' drag
        /// </summary>
        public void InitializeGetMarkerMessagesFunc(string graphName, Func<double[], double[], string[]> getMarkerMessages)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.InitializeGetMarkerMessagesFunc(getMarkerMessages);
        }

        /// <summary>
        /// This method enables the zooming on the X axis for all the graphs on screen
        /// </summary>
        public void EnableZoomX()
        {
            // Applies to all graphs and ignores names, like EnableZoomXY, EnablePan, AddMarker and
            // DeleteMarker.
            foreach (IGraph g in graphs)
                g.EnableZoomX();
        }

        public void EnableZoomXY()
        {
            foreach (IGraph g in graphs)
                g.EnableZoomXY();
        }

        /// <summary>
        /// This method enables the Pan on graphs
        /// </summary>
        public void EnablePan()
        {
            foreach (IGraph g in graphs)
                g.EnablePan();
        }


        /// <summary>
        /// This method adds a vertical line to the graph
        /// </summary>
        public void AddMarker()
        {
            foreach (IGraph g in graphs)
                g.AddMarker();
        }


        /// <summary>
        /// Adds markers to graphs, relatively to numbers.
        /// 
        /// Graph must exist.
        /// </summary>
        public void AddMarkers(string graphName, int xAxisId = 0, double minGraphX = double.NaN, double maxGraphX = double.NaN, double minGraphY = double.NaN, double maxGraphY = double.NaN)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
            {
                g.AddMarkers(xAxisId, minGraphX, maxGraphX, minGraphY, maxGraphY);
                // Removing before adding keeps one subscription per graph however often AddMarkers
                // is called. Removing a handler that is not attached does nothing.
                g.MarkersDrag -= G_MarkersDrag;
                g.MarkersDrag += G_MarkersDrag;
            }
        }


        private void G_MarkersDrag(object sender, EventArgs e)
        {
            OnMarkersDragging();
        }

        ///<summary>
        ///This method removes the markers in the specified graph
        /// </summary>
        public void RemoveMarkers(string graphName)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.RemoveMarkers();
        }

        /// <summary>
        /// This method deletes a marker, if any, to the graph
        /// </summary>
        public void DeleteMarker()
        {
            foreach (IGraph g in graphs)
                g.DeleteMarker();
        }

        #endregion


        #region AxesUnitsMethods
        //This region will include methods to handel Axis Labels

        /// <summary>
        /// This method sets axis units in accordance with the given values
        /// </summary>
        public void SetAxes(string graphName, double x1Max, string x1Unit, double x2Max, string x2Unit, string yUnit)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetAxes(x1Max, x1Unit, x2Max, x2Unit, yUnit);
        }


        /// <summary>
        /// Sets the X-Axis scale for each selected graph.
        /// 
        /// The X-Axis scale is used to set the length of the axis. For example if the unit of measurement for an axis is Time (seconds) then
        /// the X-Axis scale can be set from 0 seconds to 100 seconds.
        /// </summary>
        /// <param name="xMin" />
        /// <param name="xMax" />
        public void SetXAxesScale(string graphName, double xMin, double xMax)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetXAxesScale(xMin, xMax);
        }


        /// <summary>
        /// Sets the Y-Axis scale for each selected graph.
        /// 
        /// The Y-Axis scale is used to set the amplitude range of the axis.
        /// </summary>
        /// <param name="yMin" />
        /// <param name="yMax" />
        public void SetYAxesScale(string graphName, double yMin, double yMax)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetYAxesScale(yMin, yMax);
        }


        /// <summary>
        /// Reset axes step values
        /// </summary>
        public void SetAxesSteps(string graphName)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetAxesSteps();
        }
        #endregion


        #region Histogram
        //This region will include the needed functions for Histogram

        /// <summary>
        /// This method is used to fill the histogram grid from the drawn curves
        /// </summary>
        public void GetHistogramGrid(string graphName, ref double[,] grid)
        {
            // Every matching graph fills the same grid in turn.
            foreach (IGraph g in GetGraphsByName(graphName))
                g.getHistogramGrid(ref grid);
        }

        /// <summary>
        /// This method gets the values of the markers' places while a graph is drawn
        /// </summary>
        public bool GetMarkersLocation(string graphName, ref double markerX1, ref double markerX2, ref double markerY1, ref double markerY2)
        {
            // The graph must exist; only the first match is read.
            IGraph foundGraph = GetGraphsByName(graphName).FirstOrDefault();
            return foundGraph.GetMarkersLocation(ref markerX1, ref markerX2, ref markerY1, ref markerY2);
        }
       
        /// <summary>
        /// This method updates the values of the histogram based on the entered parameteres
        /// </summary>
        public void UpdateHistogram(string graphName, double minX, double maxX, double minY, double maxY, double markerX1, double markerX2, double markerY1, double markerY2, double[,] grid, int xAxisId = 0, bool XHistogram = true, bool YHistogram = true)
        {
            // The graph must exist. The X and Y histograms are updated independently by their
            // flags, X first.
            IGraph foundGraph = GetGraphsByName(graphName).FirstOrDefault();
            if (XHistogram)
                foundGraph.UpdateXHistogram(minX, maxX, minY, maxY, markerX1, markerX2, markerY1, markerY2, grid, xAxisId);
            if (YHistogram)
                foundGraph.UpdateYHistogram(minX, maxX, minY, maxY, markerX1, markerX2, markerY1, markerY2, grid, xAxisId);
        }

        #endregion


        #region Curve
        //This region will include methods to handel Curves

        public int GetNumberOfCurves(string graphName)
        {
            int numofSeries = 0;
            // Sums the curves across all graphs matching the name.
            foreach (IGraph g in GetGraphsByName(graphName))
                numofSeries += g.GetNumberOfCurves();
            return numofSeries;
        }
        public void RemoveCurveAt(string graphName, int index)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.RemoveCurveAt(index);
        }
        public int NumberOfSeriesStartingWith(string graphName, String curveName)
        {
            // Returns the first match's count, or 0 when no graph matches.
            foreach (IGraph g in GetGraphsByName(graphName))
                return g.NumberOfSeriesStartingWith(curveName);
            return 0;
        }
        #endregion


        #region MouseMove
        //This region will include methods related to MouseMove event

        //This method requests a MouseMove to happen when anything specified in the graph has a mousemove on it
        private void G_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            for (int i = 0; i < graphs.Count; i++)
            {
                // Stops at the first graph whose surface matches. tempGraph only moves to a graph
                // that has curves, otherwise it keeps the previous title.
                if (graphs[i].GetSurfaceHashCode() == sender.GetHashCode())
                {
                    if (graphs[i].GetNumberOfCurves() != 0)
                        tempGraph = graphs[i].GraphTitle;
                    break;
                }
            }
            // Raised even when no graph matched the sender.
            OnMouseMove(sender, e);
        }

        public void GetMouseCoordinates(string graphName, double eX, double eY, ref double xCoord, ref double yCoord, int xAxisId = 0)
        {
            // Each match writes the same refs, so the last match's coordinates remain.
            foreach (IGraph g in GetGraphsByName(graphName))
                g.GetMouseCoordinates(eX, eY, ref xCoord, ref yCoord, xAxisId);
        }

        #endregion

        #region SetSeriesSelection
        //This region will include methods to handel curve's SeriesSelection event
        private void G_SeriesSelection(object sender, EventArgs e)
        {
            OnSeriesSelection();
        }

        public bool IsCurveSelected(string graphName)
        {
            // Returns false for an unknown name instead of throwing.
            if (GetGraphsByName(graphName).FirstOrDefault() != null)
                return GetGraphsByName(graphName).FirstOrDefault().IsCurveSelected();
            else
                return false;
        }

        public void DeleteSelectedCurve(string graphName)
        {
            // An unknown name does nothing.
            if (GetGraphsByName(graphName).FirstOrDefault() != null)
                GetGraphsByName(graphName).FirstOrDefault().DeleteSelectedCurve();
        }

        public void AddSeriesSelectionEvent(string graphName)
        {
            if (GetGraphsByName(graphName).FirstOrDefault() != null)
                GetGraphsByName(graphName).FirstOrDefault().AddSeriesSelectionEvent();
        }

        public string GetSelectedCurveName(string graphName)
        {
            // Returns null for an unknown name.
            if (GetGraphsByName(graphName).FirstOrDefault() != null)
                return GetGraphsByName(graphName).FirstOrDefault().GetSelectedCurveName();
            else
                return null;
        }
        #endregion

        #region General Events
        //This region will include some extra methods

        /// <summary>
        /// This method hides and clears everything on the specified graph
        /// </summary>
        /// <param name="graphName"></param>
        public void HideAndClearAll(string graphName)
        {
            List<IGraph> foundGraph = GetGraphsByName(graphName).ToList();
            for (int i = 0; i < foundGraph.Count; i++)
                foundGraph[i].HideAndClearAll();
        }

        /// <summary>
        /// This method retrieve initial graph scale
        /// </summary>
        /// <param name="graphName"></param>
        /// <param name="xMin"></param>
        /// <param name="xMax"></param>
        /// <param name="yMin"></param>
        /// <param name="yMax"></param>
        public void GetInitialGraphScale(string graphName, ref double xMin, ref double xMax, ref double yMin, ref double yMax)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.GetInitialGraphScale(ref xMin, ref xMax, ref yMin, ref yMax);
        }

        /// <summary>
        /// This method sets the graph backgreound color and its foreground color based on the parameters entered
        /// </summary>
        /// <param name="graphBackgroundColor"></param>
        /// <param name="graphElementsColor"></param>
        public void SetGraphBackgroundColor(System.Drawing.Color graphBackgroundColor, System.Drawing.Color graphElementsColor)
        {
            // Applies to every graph, not one by name. LightTheme follows the chosen background so
            // GetForegroundColor stays in step.
            foreach (IGraph g in graphs)
            {
                g.SetGraphColor(graphBackgroundColor, graphElementsColor);

                // System.Drawing.Color equality also compares the colour's name, so only
                // Color.Black itself selects the dark theme. A black built with FromArgb counts as
                // light.
                if (graphBackgroundColor == System.Drawing.Color.Black)
                    g.LightTheme = false;
                else
                    g.LightTheme = true;
            }
        }


        /// <summary>
        /// This method clears all the points of a selected curve
        /// </summary>
        public void ClearPoints(string graphName, string curveName)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.ClearPoints(curveName);
        }


        /// <summary>
        /// This method clears all points of all the curves which its names start with the entered character
        /// </summary>
        public void ClearCurveStartingWith(string graphName, string curveName)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.ClearCurveStartingWith(curveName);
        }

        /// <summary>
        /// This method gets xShift and yShift of the graph for the given aspect ratio
        /// </summary>
        public void GetGraphShift(string graphName, double AspectRatio, ref double xShift, ref double yShift)
        {
            // Each match writes the same refs, so the last match's shifts remain.
            foreach (IGraph g in GetGraphsByName(graphName))
                g.GetGraphShift(AspectRatio, ref xShift, ref yShift);
        }

        /// <summary>
        /// This method returns the number of points of a selected curve
        /// </summary>
        public int NumberOfSeriesPoints(string graphName, string curveName)
        {
            // Returns the first match's count, or 0 when no graph matches.
            foreach (IGraph g in GetGraphsByName(graphName))
                return g.NumberOfSeriesPoints(curveName);
            return 0;
        }

        /// <summary>
        /// This method sets the density of points with the given smoothing window
        /// </summary>  
        public void SetDensityOfPoints(String graphName, int[,] densityOfPoints, int smoothingWindow)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetDensityOfPoints(densityOfPoints, smoothingWindow);
        }

        /// <summary>
        /// This method sets the density points of the X and Y axes
        /// </summary>
        public void SetDensityOfPoints(String graphName, PointList DensityGraphPointsOfX, PointList DensityGraphPointsOfY)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetDensityOfPoints(DensityGraphPointsOfX, DensityGraphPointsOfY);
        }

        /// <summary>
        /// This method refresh the Graph without changing its axis 
        /// </summary>
        public void RefreshGraphWithoutAxisChange()
        {
            foreach (IGraph g in graphs)
                g.RefreshGraphWithoutAxisChange();
        }

        /// <summary>
        /// This method applies Auto scale for all the graphs
        /// </summary>
        public void ApplyAutoScale()
        {
            foreach (IGraph g in graphs)
                g.ApplyAutoScale();
        }

        /// <summary>
        /// This method returns the number of the graphs 
        /// </summary>
        public int GetNumberOfGraphs()
        {
            return graphs.Count;
        }

        /// <summary>
        /// This method return the graph name (based on the index) graph list if it's available, else it returns empty string. 
        /// </summary>
        public string GetGraphNameAt(int index)
        {
            // An index at or past the end, or a null title, gives an empty string. A negative
            // index still reaches graphs[index] and throws.
            if (GetNumberOfGraphs() > index && graphs[index].GraphTitle != null)
                return graphs[index].GraphTitle;
            else
                return "";
        }

        /// <summary>
        /// This method return the graph foreground color based on graph theme (black background theme, gray background theme) 
        /// </summary>
        public Color GetForegroundColor(string graphName)
        {
            IGraph foundGraph = GetGraphsByName(graphName).FirstOrDefault();
            // An unknown name gives the default Color value rather than an exception.
            if (foundGraph != null)
            {
                // SlateGray matches the elements colour GraphFactory sets for light graphs.
                if (foundGraph.LightTheme)
                    return Colors.SlateGray;
                else
                    return Colors.White;
            }  
            else return new Color();
        }

        /// <summary>
        /// This method converts drawing color to be set on the content of the graphs (like axis and markers)
        /// </summary>
        public System.Windows.Media.Color DrawingColorToMediaColor(System.Drawing.Color color)
        {
            // Alpha is dropped, because FromRgb always gives a fully opaque colour. For example,
            // ARGB (128,255,0,0) becomes (255,255,0,0).
            return System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
        }

        /// <summary>
        /// This method reset markers colors (useful when the markers are dragged on others or some how go over or selected)
        /// </summary>
        public void ResetMarkersColor(string graphName, string selectedMarker=null)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.ResetMarkersColor(selectedMarker);
        }

        /// <summary>
        /// This method sets scale to default for all the specified graph (the displayed data will remain the same without panned and zoomed)
        /// </summary>
        public void SetScaleToDefault(string graphName)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetScaleToDefault();
        }

        /// <summary>
        /// This method changes the visibility of overview based on the desired graph name
        /// </summary>
        public void ChangeOverviewVisibility(string graphName, bool IsVisible)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.ChangeOverviewVisibility(IsVisible);
        }

        public void SetXAxesScaleLimits(string graphName, double xMin, double xMax)
        {
            foreach (IGraph g in GetGraphsByName(graphName))
                g.SetXAxesScaleLimits(xMin, xMax);
        }

        #endregion

    }

}
