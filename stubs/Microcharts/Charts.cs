// Stand-in for Microcharts and Microcharts.Forms: a line chart holds its series of entries (values with labels) and the
// chart view shows the chart. Nothing is drawn: the Android host prints a chart's series as text.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    /// <summary>A value of a chart, with its label (the x axis) and the text shown at it.</summary>
    public class ChartEntry
    {
        public ChartEntry(float? value) => Value = value;

        public float? Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
    }

    /// <summary>A named line of a chart.</summary>
    public class ChartSerie
    {
        public string Name { get; set; }
        public SKColor Color { get; set; }
        public IEnumerable<ChartEntry> Entries { get; set; } = Enumerable.Empty<ChartEntry>();
    }

    public abstract class Chart
    {
        public IEnumerable<ChartSerie> Series { get; set; } = Enumerable.Empty<ChartSerie>();
        public float LabelTextSize { get; set; } = 16;
    }

    public class LineChart : Chart
    {
    }
}

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart { get => (Chart)GetValue(ChartProperty); set => SetValue(ChartProperty, value); }

        /// <summary>The chart as text: each series with its values (an entry without a value is a gap in its line).</summary>
        public IEnumerable<string> Describe()
            => Chart?.Series.Select(s => $"{s.Name}: {string.Join(" | ", s.Entries.Where(e => e.Value != null).Select(e => $"{e.Label} {e.ValueLabel}".Trim()))}") ?? Enumerable.Empty<string>();
    }
}
