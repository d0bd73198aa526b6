/*
 * Declares the charting contract used by PelviZa and the two enums it takes. Curves are drawn from
 * parallel x and y arrays, and annotations are added and then shown or hidden by name. The
 * contract also covers markers, zoom, pan, axis scaling and histogram updates. Graph activity is
 * reported through events, each paired with a public On… method that raises it. Unqualified Color
 * here resolves to System.Windows.Media.Color because of the using directive.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media;

namespace PelviZa
{
	/// <summary>
	/// Selects the kind of overlay that AddAnnotation creates. The values are numbered explicitly
	/// from 0 to 3, so reordering the members keeps each one's integer value.
	/// </summary>
	public enum AnnotationType
	{
		LineAnnotation = 0,
		LineAndBoxAnnotation = 1,
		LineSeries = 2,
		ScatterSeries = 3
	}

	/// <summary>
	/// Passed to Draw to choose how a curve is first plotted. The numbering is explicit in the same
	/// way as AnnotationType.
	/// </summary>
	public enum InitialGraphType
	{
		SmoothedColorDensitySeries = 0,
		LineSeries = 1,
		ScatterSeries = 2,
		Histogram = 3
	}

	public interface IGraph
	{
		// method for drawing
		void Draw(string curveName, double[] x, double[] y, InitialGraphType initialGraphType, Color? c = null);

		/// <summary>
		/// The name is the key that ShowAnnotation and HideAnnotation take later. The x and y
		/// arrays are paired index by index.
		/// </summary>
		void AddAnnotation(string name, AnnotationType annotationType, Color color, bool fillArea, double[] x, double[] y);

		// adding coloring annotation for color-graded graph
		void AddColoringAnnotation(List<string> curvesName, List<SortedDictionary<double, double>> curvesValue, List<Color> colors);

		// show or hide annotation by name and hide all annotations
		void ShowAnnotation(string name, bool bringToFront = false, bool sendToBack = false);

		void ShowAnnotationStarting(string name, bool bringToFront = false, bool sendToBack = false);

		void HideAnnotation(string name);

		void HideAnnotationStarting(string name);

		// get graph parameters
		void GetGraphMinMaxScale(ref double minX, ref double maxX, ref double minY, ref double maxY, int xAxisId = 0);

		// clear graph
		void Clear(string name);

		// refresh the graph
		void Refresh();

		// get array and update histogram
		void getHistogramGrid(ref double[,] grid);

		/// <summary>
		/// Has the same signature as UpdateYHistogram. The grid argument is a two-dimensional array
		/// of the kind filled through the ref parameter of getHistogramGrid.
		/// </summary>
		void UpdateXHistogram(double minX, double maxX, double minY, double maxY, double markerX1, double markerX2,
							  double markerY1, double markery2, double[,] grid, int xAxisId = 0);

		void UpdateYHistogram(double minX, double maxX, double minY, double maxY, double markerX1, double markerX2,
							  double markerY1, double markery2, double[,] grid, int xAxisId = 0);

		// Marker methods
		bool GetMarkersLocation(ref double markerX1, ref double markerX2, ref double markerY1, ref double markerY2);

		// set values
		string GraphTitle { get; set; }

		string XUnit { get; set; }

		string YUnit { get; set; }

		string X2Unit { get; set; }

		/// <summary>
		/// A double that goes with X2Unit. Several methods take an xAxisId that defaults to 0,
		/// which points to more than one x axis.
		/// </summary>
		double X2Factor { get; set; }

		bool IsPeriodic { get; set; }

		bool IsColorGraded { get; set; }

		bool LightTheme { get; set; }

		// enable zoom and pan
		void EnableZoomX();

		void EnableZoomXY();

		void EnablePan();

		// add and remove markers
		void AddMarker();

		/// <summary>
		/// The bounds default to NaN so that callers can leave them out. An implementation has to
		/// test them with double.IsNaN, because NaN == NaN is false.
		/// </summary>
		void AddMarkers(int xAxisId = 0,
						double minGraphX = Double.NaN, double maxGraphX = Double.NaN,
						double minGraphY = Double.NaN, double maxGraphY = Double.NaN);

		void RemoveMarkers();

		void DeleteMarker();

		/// <summary>
		/// The supplied function takes two double arrays and returns string arrays. It is stored
		/// for use in marker messages.
		/// </summary>
		void InitializeGetMarkerMessagesFunc(Func<Double[], Double[], string[]> getMarkerMessages);

		// auto scaling stop event
		event EventHandler StopAutoScalingRequestedByGraph;

		void OnStopAutoScalingRequestedByGraph(object sender, EventArgs e);

		// graph was Mousedown event (to stop auto scaling)
		event EventHandler GraphMousedown;

		void OnGraphMousedown(object sender, EventArgs e);

		//add event for markers dragging
		event EventHandler MarkersDrag;

		/// <summary>
		/// Unlike the other raisers, it takes no sender or EventArgs.
		/// </summary>
		void OnMarkersDragging();

		// set custom axis number and unit
		void SetAxes(double x1Max, string x1Unit, double x2Max, string x2Unit, string yUnit);

		int GetNumberOfCurves();

		void RemoveCurveAt(int index);

		int NumberOfSeriesStartingWith(string curveName);

		//add cursor activity event
		event MouseEventHandler GraphMouseMove;

		void OnMouseMove(object sender, MouseEventArgs e);

		/// <summary>
		/// Takes raw eX and eY values and returns graph coordinates through ref parameters for the
		/// chosen x axis.
		/// </summary>
		void GetMouseCoordinates(double eX, double eY, ref double xCoord, ref double yCoord, int xAxisId = 0);

		// add curve mouse click event
		event EventHandler SeriesSelection;

		void OnSeriesSelection(object sender, EventArgs e);

		bool IsCurveSelected();

		void DeleteSelectedCurve();

		void AddSeriesSelectionEvent();

		string GetSelectedCurveName();

		// hide and clear all
		void HideAndClearAll();

		double GetSurfaceHashCode();

		void SetBorderColorAndThickness(Color color, double Borderthickness);

		/// <summary>
		/// Takes System.Drawing.Color, while SetBorderColorAndThickness and SetCurveColor take
		/// System.Windows.Media.Color, so callers must convert between the two.
		/// </summary>
		void SetGraphColor(System.Drawing.Color graphBackgroundColor, System.Drawing.Color graphElementsColor);

		void GetInitialGraphScale(ref double xMin, ref double xMax, ref double yMin, ref double yMax);

		void ClearPoints(string curveName);

		void ClearCurveStartingWith(string curveName);

		void GetGraphShift(double AspectRation, ref double xShift, ref double yShift);

		int NumberOfSeriesPoints(string curveName);

		// density of points modified methods
		void SetDensityOfPoints(int[,] SetDensityOfPoints, int smoothingWindow);

		void SetDensityOfPoints(PointList DensityGraphPointsOfX, PointList DensityGraphPointsOfY);

		void RefreshGraphWithoutAxisChange();

		// auto scale methods
		void ApplyAutoScale();

		void SetCurveColor(string name, System.Windows.Media.Color color);

		/// <summary>
		/// selectedMarker is optional and defaults to null.
		/// </summary>
		void ResetMarkersColor(string selectedMarker = null);

		// user scale methods
		void SetAxesSteps();

		void SetXAxesScale(double xMin, double xMax);

		void SetYAxesScale(double yMin, double yMax);

		void SetXAxesScaleLimits(double xMin, double xMax);

		void SetScaleToDefault();

		void GetYValueScale(ref double minY, ref double maxY);

		void ChangeOverviewVisibility(bool isVisible);
	}
}
