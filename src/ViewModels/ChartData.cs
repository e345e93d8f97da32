/*
 * Holds one named chart series: its integer values and a color string for drawing it.
 */
namespace ShowerManagerv3.ViewModels;

public class ChartData
{
    public ChartData(string name, int[] points, string color)
    {
        Name = name;
        Values = points;
        Color = color;
    }

    public string Name { get; set; }
    public int[] Values { get; set; }
    public string Color { get; set; } // defines line color for chart
}
