// Stand-in for the Silverlight runtime: only the types and members that the page calls. It draws and plays
// nothing; it holds what the page sets, so that the host and the tests can read it back.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows {
    public sealed class DependencyProperty {
        internal readonly object DefaultValue;
        internal DependencyProperty(object defaultValue) { DefaultValue = defaultValue; }
    }

    public class DependencyObject {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        /// <summary>
        /// Stores any object without checking it against the property's type or raising a change
        /// notification, unlike the platform, which rejects a value of the wrong type.
        /// </summary>
        public void SetValue(DependencyProperty property, object value) { values[property] = value; }
        public object GetValue(DependencyProperty property) {
            return values.TryGetValue(property, out object value) ? value : property.DefaultValue;
        }
    }

    public class UIElement : DependencyObject {
        public static readonly DependencyProperty OpacityProperty = new DependencyProperty(1.0);
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Transform RenderTransform { get; set; }
    }

    public class FrameworkElement : UIElement {
        /// <summary>
        /// Width and Height default to 0 in this stub, unlike the platform, where an unset size is
        /// NaN.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty HeightProperty = new DependencyProperty(0.0);
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public event EventHandler Loaded;
        // The x:Name table of the XAML that this element is the root of; the host fills it.
        internal Dictionary<string, object> Names;
        public object FindName(string name) { return Names != null && Names.TryGetValue(name, out object found) ? found : null; }
        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, EventArgs.Empty); }
    }

    public struct Point {
        public double X, Y;
        public Point(double x, double y) { X = x; Y = y; }
    }
}

namespace System.Windows.Controls {
    public class Canvas : FrameworkElement {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class TextBlock : FrameworkElement {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement {
        public string Source { get; set; }
    }

    public class MediaElement : FrameworkElement {
        // Plays from its creation, as the plug-in starts the music on load; setting Position seeks.
        DateTime zero = DateTime.Now;
        public string Source { get; set; }
        public TimeSpan Position { get { return DateTime.Now - zero; } set { zero = DateTime.Now - value; } }
    }
}

namespace System.Windows.Shapes {
    public abstract class Shape : FrameworkElement {
        public Brush Fill { get; set; }
    }
    public class Rectangle : Shape { }
    public class Ellipse : Shape { }
}

namespace System.Windows.Media {
    public struct Color {
        public byte R, G, B;
        public static Color FromRgb(byte r, byte g, byte b) { return new Color { R = r, G = g, B = b }; }
    }

    public abstract class Brush : DependencyObject { }

    public class SolidColorBrush : Brush {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class GradientStop : DependencyObject {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class LinearGradientBrush : Brush {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public List<GradientStop> GradientStops { get; } = new List<GradientStop>();
    }

    public abstract class Transform : DependencyObject { }

    public class TransformGroup : Transform {
        public List<Transform> Children { get; } = new List<Transform>();
    }

    public class ScaleTransform : Transform {
        /// <summary>
        /// Both scales default to 0 here, unlike the platform's ScaleTransform, which starts at 1.
        /// </summary>
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
    }

    public class RotateTransform : Transform {
        public double Angle { get; set; }
    }

    public class TranslateTransform : Transform {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class SkewTransform : Transform {
        public double CenterX { get; set; }
        public double AngleY { get; set; }
    }
}

// The page imports these two namespaces and uses nothing from them.
namespace System.Windows.Ink {
    internal class Stroke { }
}

namespace System.Windows.Media.Animation {
    internal class Storyboard { }
}

namespace System.Windows.Browser {
    /// <summary>
    /// Never ticks on its own in this stub: only the host's Turn raises Tick, unlike the platform's
    /// timer, which fires on the browser's clock while enabled.
    /// </summary>
    public class HtmlTimer {
        // Timers made while a host loads a page are that host's to run.
        [ThreadStatic] internal static List<HtmlTimer> Created;
        public HtmlTimer() { if (Created != null) Created.Add(this); }
        public int Interval { get; set; }
        public bool Enabled { get; set; }
        public event EventHandler Tick;
        internal void RaiseTick() { if (Tick != null) Tick(this, EventArgs.Empty); }
    }
}
