using System.Windows;
using System.Windows.Media;

namespace PcInfo.Controls;

/// <summary>Poängring: en svag hel ring och ovanpå den en båge för Value av 100.</summary>
public sealed class ScoreRing : FrameworkElement
{
    private const double Thickness = 12;

    // AffectsRender makes WPF call OnRender again whenever either property changes.
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(ScoreRing),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty RingBrushProperty = DependencyProperty.Register(
        nameof(RingBrush), typeof(Brush), typeof(ScoreRing),
        new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public Brush RingBrush
    {
        get => (Brush)GetValue(RingBrushProperty);
        set => SetValue(RingBrushProperty, value);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var center = new Point(ActualWidth / 2, ActualHeight / 2);
        double radius = Math.Min(ActualWidth, ActualHeight) / 2 - Thickness / 2;
        if (radius <= 0) return;

        // The faint ring is a see-through copy, since the brush itself may be a frozen resource.
        var faint = RingBrush.Clone();
        faint.Opacity = 0.15;
        dc.DrawEllipse(null, new Pen(faint, Thickness), center, radius, radius);

        double fraction = Math.Clamp(Value, 0, 100) / 100;
        if (fraction <= 0) return;
        var pen = new Pen(RingBrush, Thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        if (fraction >= 1)
        {
            dc.DrawEllipse(null, pen, center, radius, radius);
            return;
        }
        // The arc starts at twelve o'clock and runs clockwise.
        double angle = fraction * 2 * Math.PI;
        var start = new Point(center.X, center.Y - radius);
        var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
        var figure = new PathFigure { StartPoint = start, IsClosed = false };
        figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true));
        dc.DrawGeometry(null, pen, new PathGeometry([figure]));
    }
}
