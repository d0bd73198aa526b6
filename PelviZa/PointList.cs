using System.Collections.Generic;
using System.Windows;

namespace PelviZa
{
    /// <summary>
    /// A list of points, as the density points along X and along Y
    /// </summary>
    public class PointList : List<Point>
    {
    }
}
