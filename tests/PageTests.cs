// Each test loads src/Page.xaml through the stand-in host, seeks "mp3", makes one turn of the timer loop and
// reads what the page set. The label shows the t that the tick drew, so expectations are worked out from it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Silverlight;
using Xunit;

public class PageTests {
    const string Src = "../../../../src/";

    // Loads the page, or a copy of its XAML without the element of that name.
    static Host Load(string without = null) {
        if (without == null) return new Host(Src + "Page.xaml");
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        XElement xaml = XElement.Load(Src + "Page.xaml");
        xaml.Elements().Single(e => (string)e.Attribute(x + "Name") == without).Remove();
        xaml.SetAttributeValue(x + "Class", "kala.Page;assembly=" + Path.GetFullPath(Src + "ClientBin/kala.dll"));
        string path = Path.GetTempFileName();
        xaml.Save(path);
        return new Host(path);
    }

    static T Find<T>(Host host, string name) { return (T)host.Root.FindName(name); }
    static T[] All<T>(Host host) { return host.Root.Children.OfType<T>().ToArray(); }
    static string[] Label(Host host) { return Find<TextBlock>(host, "label").Text.Split(' '); }
    static double Left(UIElement e) { return (double)e.GetValue(Canvas.LeftProperty); }
    static double Top(UIElement e) { return (double)e.GetValue(Canvas.TopProperty); }

    static double Tick(Host host, double seconds) {
        Find<MediaElement>(host, "mp3").Position = TimeSpan.FromSeconds(seconds);
        host.Turn();
        return double.Parse(Label(host)[^1]);
    }

    [Fact]
    public void StartAddsBarsAndBlobsThenTheTimerDrawsAFrame() {
        Host host = Load();
        Assert.Equal("kala.Page", host.Root.GetType().FullName);
        Assert.Equal(32, All<Rectangle>(host).Length);
        Assert.Equal(440, All<Ellipse>(host).Length);
        host.Turn();
        Assert.Equal("f:1", Label(host)[1]);
    }
}
