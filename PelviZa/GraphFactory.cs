namespace PelviZa
{
    /// <summary>
    /// Creates the graphs that GraphManager lays out
    /// </summary>
    public static class GraphFactory
    {
        /// <summary>
        /// Creates a graph with the given title, units, kind and theme
        /// </summary>
        public static IGraph GetNewGraph(string name, string xUnit, string yUnit, string x2Unit, double x2Factor,
                                         bool isColorGraded, bool isPeriodic, bool lightTheme, double desiredAspectRatio)
        {
            // desiredAspectRatio may arrive as NaN, the default AddGraph passes.
            Graph graph = new Graph
            {
                GraphTitle = name,
                XUnit = xUnit,
                YUnit = yUnit,
                X2Unit = x2Unit,
                X2Factor = x2Factor,
                IsColorGraded = isColorGraded,
                IsPeriodic = isPeriodic,
                LightTheme = lightTheme,
                DesiredAspectRatio = desiredAspectRatio
            };
            // Only the light theme overrides the colours here. GraphManager.GetForegroundColor
            // returns SlateGray for light graphs, so the two places must change together.
            if (lightTheme)
                graph.SetGraphColor(System.Drawing.Color.WhiteSmoke, System.Drawing.Color.SlateGray);
            return graph;
        }
    }
}
