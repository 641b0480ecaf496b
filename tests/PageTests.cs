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
    /// <summary>
    /// Four levels up from the test's working directory, so the tests depend on running from the
    /// build output folder.
    /// </summary>
    const string Src = "../../../../src/";

    // Loads the page, or a copy of its XAML without the element of that name.
    static Host Load(string without = null) {
        if (without == null) return new Host(Src + "Page.xaml");
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        XElement xaml = XElement.Load(Src + "Page.xaml");
        // Only direct children of the root are searched, and Single throws unless exactly one of
        // them has that x:Name.
        xaml.Elements().Single(e => (string)e.Attribute(x + "Name") == without).Remove();
        // The copy lives in the temp folder, so the assembly path is made absolute; Path.Combine
        // in the host then returns it unchanged.
        xaml.SetAttributeValue(x + "Class", "kala.Page;assembly=" + Path.GetFullPath(Src + "ClientBin/kala.dll"));
        string path = Path.GetTempFileName();
        xaml.Save(path);
        Host host = new Host(path);
        // Deleting right away is fine because the host reads the XAML only in its constructor.
        File.Delete(path);
        return host;
    }

    static T Find<T>(Host host, string name) { return (T)host.Root.FindName(name); }
    /// <summary>
    /// Direct children of the root only, in XAML order, which the tests index into as bars[i] and
    /// blobs[i].
    /// </summary>
    static T[] All<T>(Host host) { return host.Root.Children.OfType<T>().ToArray(); }
    /// <summary>
    /// The second field is the frame count "f:n", the third the mean milliseconds per frame, and
    /// the last the time t that the tick drew.
    /// </summary>
    static string[] Label(Host host) { return Find<TextBlock>(host, "label").Text.Split(' '); }
    /// <summary>
    /// An unset Left or Top reads back as the 0.0 default.
    /// </summary>
    static double Left(UIElement e) { return (double)e.GetValue(Canvas.LeftProperty); }
    static double Top(UIElement e) { return (double)e.GetValue(Canvas.TopProperty); }

    /// <summary>
    /// The music clock keeps running after the seek, so the returned t can be slightly later than
    /// seconds; expectations are computed from it.
    /// </summary>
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

    [Fact]
    public void IntroSwaysBarsInLightsAndBlobsFlyAtTheViewer() {
        Host host = Load();
        Find<Canvas>(host, "lights").Opacity = 0.5;
        Find<Canvas>(host, "blobs").Opacity = 0.4;
        double t = Tick(host, 20);
        Rectangle[] bars = All<Rectangle>(host);
        for (int i = 0; i < 16; ++i) {
            // At t = 20 and i = 0, red = 5 + 26.6 = 31.6 and green = 20.
            double red = 5 + t * 1.33 + i * 1.7 * Math.PI / 16, green = t + i * Math.PI / 16;
            AssertBar(bars[i], 0.5, Math.Cos(red) * 18, Math.Sin(red) * 220 * 0.6 / 1.7);
            AssertBar(bars[16 + i], 0.3, Math.Cos(green) * 15, Math.Sin(green) * 110);
        }
        Ellipse[] blobs = All<Ellipse>(host);
        Assert.All(blobs, b => { Assert.InRange(b.Opacity, 0, 0.06); Assert.InRange(b.Width, 10, 2200); Assert.Equal(b.Width, b.Height); });
        Assert.Contains(blobs, b => b.Opacity > 0.055);
        double[] widths = blobs.Select(b => b.Width).ToArray();
        Tick(host, 20.5);
        // Half a second later, at most 40 of the 440 blobs may have failed to grow.
        Assert.InRange(blobs.Where((b, i) => b.Width > widths[i]).Count(), 400, 440);
    }

    static void AssertBar(Rectangle bar, double opacity, double angle, double y) {
        Assert.Equal(opacity, bar.Opacity, 9);
        Assert.Equal(angle, ((SkewTransform)bar.RenderTransform).AngleY, 9);
        Assert.Equal(y - 288, Top(bar), 9);
    }

    [Fact]
    public void BlobsOpacityMayBeAbsentAndZeroLeavesThemStill() {
        // With the "blobs" canvas removed, FindName returns null for it, and the blobs still show
        // at up to 0.15.
        Host host = Load("blobs");
        Tick(host, 20);
        Assert.InRange(All<Ellipse>(host).Max(b => b.Opacity), 0.14, 0.15);
        host = Load();
        Find<Canvas>(host, "blobs").Opacity = 0;
        Tick(host, 20);
        Assert.All(All<Ellipse>(host), b => Assert.Equal(0, b.Width));
    }

    [Fact]
    public void PauseMovesNothing() {
        Host host = Load();
        Tick(host, 60);
        Assert.All(All<Rectangle>(host), r => Assert.Equal(0, r.Opacity));
        Assert.All(All<Ellipse>(host), b => Assert.Equal(0, b.Width));
        // Only canvases that hold children are checked.
        Assert.All(All<Canvas>(host).Where(c => c.Children.Count > 0), c => Assert.Equal(0, c.Opacity));
    }

    [Fact]
    public void PhotosZoomOneAtATimeAndFadeAtTheEndOfTheirSlot() {
        Host host = Load();
        // At 2.5 slots, photo 2 shows with f = 0.25 and s = 2.7 / 0.55 ≈ 4.91; its fade term is
        // negative, so the child stays at 1. At 3.9 slots, f = 0.01 and s ≈ 38.6, and the child
        // drops to 0.2.
        AssertPhoto(host, 2, Tick(host, 75.176 + 2.5 * 5.328));
        AssertPhoto(host, 3, Tick(host, 75.176 + 3.9 * 5.328));
    }

    static void AssertPhoto(Host host, int shown, double t) {
        for (int i = 0; i < 8; ++i) Assert.Equal(i == shown ? 1.0 : 0.0, Find<Canvas>(host, "p" + i).Opacity);
        Canvas photo = Find<Canvas>(host, "p" + shown);
        double tphoto = (t - 75.176) / 5.328, f = (1 - tphoto + shown) * (1 - tphoto + shown), s = 2.7 / (0.05 + 2 * f);
        Assert.Equal(640 - s * 20, Left(photo), 9);
        Assert.Equal(96 - s * 20, Top(photo), 9);
        var transforms = ((TransformGroup)photo.RenderTransform).Children;
        // Index 1 of the group is the rotation and index 2 the scale.
        Assert.Equal(Math.Sin(tphoto * 3) * 15, ((RotateTransform)transforms[1]).Angle, 9);
        Assert.Equal(s, ((ScaleTransform)transforms[2]).ScaleX, 9);
        Assert.Equal(1 - Math.Clamp((0.05 - f) * 20, 0, 1), photo.Children[0].Opacity, 9);
    }

    [Theory]
    [InlineData(122.3)]
    [InlineData(130)] // alpha clamped to 1: faded out
    public void LogoShrinksIntoPlaceAndFades(double seconds) {
        Host host = Load();
        // At 122.3 s, alpha = 0.495, w ≈ 236.2 and opacity ≈ 0.755. At 130 s, alpha is clamped to
        // 1, so w ≈ 118.5 and opacity is 0.
        double t = Tick(host, seconds), alpha = Math.Min(1, (t - 117.8) * 0.11), w = 120 / (0.013 + alpha);
        Canvas logo = Find<Canvas>(host, "silver");
        Assert.Equal(1 - alpha * alpha, logo.Opacity, 9);
        Assert.Equal(640 - w / 2, Left(logo), 9);
        Assert.Equal(288 - w / 2, Top(logo), 9);
        Assert.Equal(w, ((FrameworkElement)logo.Children[0]).Height, 9);
    }

    [Fact]
    public void MusicDrivesTimeAndWithoutItTimeSinceLoadDoes() {
        Assert.InRange(Tick(Load(), 100), 100, 101);
        Host host = Load("mp3");
        // Without the music, t counts from load, so after 300 ms it must be at least 0.3.
        Thread.Sleep(300);
        host.Turn();
        Assert.InRange(double.Parse(Label(host)[^1]), 0.3, 5);
    }

    [Fact]
    public void LabelShowsFramesAndMeanMillisecondsPerFrame() {
        var clock = Stopwatch.StartNew();
        Host host = Load();
        Thread.Sleep(400);
        host.Turn();
        host.Turn();
        Assert.Equal("f:2", Label(host)[1]);
        // Two frames over at least 400 ms give a mean of at least 200 ms. The stopwatch starts
        // before the load, so elapsed / 2 bounds the mean from above.
        Assert.InRange(int.Parse(Label(host)[2]), 200, clock.ElapsedMilliseconds / 2);
    }
}
