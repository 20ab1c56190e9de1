/*
 * Builds a busy indicator from ten dots spaced evenly on a circle in an 80-unit canvas, each
 * fainter than the one before. A Viewbox scales the canvas to whatever space the control gets. A
 * rotate transform centred on the canvas turns the whole ring; the animation starts on Loaded and
 * is removed on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CommonNamespace
{
    /// <summary>
    /// Busy indicator: a ring of dots of fading opacity that turns while the control is loaded.
    /// It has no settable properties; it fills the space it is given.
    /// </summary>
    public class CircularProgressBar : UserControl
    {
        private const int DotCount = 10;
        private const double RingSize = 80.0;
        private const double DotSize = 12.0;

        private Canvas _canvas;
        private RotateTransform _rotation;

        public CircularProgressBar()
        {
            _canvas = new Canvas();
            _canvas.Width = RingSize;
            _canvas.Height = RingSize;
            _rotation = new RotateTransform(0, RingSize / 2, RingSize / 2);
            _canvas.RenderTransform = _rotation;

            // Offset of each dot's top-left corner from the circle centre: (80 - 12) / 2 = 34, so
            // dots reach from 0 to 68 + 12 = 80 and stay inside the canvas.
            double radius = (RingSize - DotSize) / 2;
            for (int i = 0; i < DotCount; i++)
            {
                double angle = 2 * Math.PI * i / DotCount;
                Ellipse dot = new Ellipse();
                dot.Width = DotSize;
                dot.Height = DotSize;
                dot.Fill = Brushes.SteelBlue;
                // Dot 0 is opaque, dot 9 has opacity 0.1.
                dot.Opacity = 1.0 - (double)i / DotCount;
                // Angle 0 puts dot 0 at top centre (34, 0); y grows downward, so later dots go
                // clockwise.
                Canvas.SetLeft(dot, radius + radius * Math.Sin(angle));
                Canvas.SetTop(dot, radius - radius * Math.Cos(angle));
                _canvas.Children.Add(dot);
            }

            Viewbox box = new Viewbox();
            box.Child = _canvas;
            this.Content = box;

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Turns anticlockwise so the brightest dot leads.
            DoubleAnimation animation = new DoubleAnimation(360, 0, new Duration(TimeSpan.FromSeconds(1)));
            animation.RepeatBehavior = RepeatBehavior.Forever;
            _rotation.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Passing null removes the endlessly repeating animation.
            _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }
    }
}
