/*
 * Plays a timed visual sequence on a Silverlight canvas, driven by a timer and keyed to the
 * playback position of the "mp3" media element, or to wall-clock time since load when that element
 * is absent. Each tick picks one phase from that time: skewing gradient bars and flying blobs, an
 * idle span, a cycle of zooming photos, then a shrinking, fading logo. Bars and blobs are built
 * once in Page_Loaded and only restyled afterwards, while photos and the logo are named elements
 * looked up on each frame. prevPhoto carries the photo shown on one tick to the next, which hides
 * it first.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace kala {
    public class Page : System.Windows.Controls.Canvas {
        const int CENTERX = 640;
        const int CENTERY = 288;
        const int TILEW = 40;
        const int TILEH = 40;
        const int PHOTO_COUNT = 8;
        const double T0_WALL = 48;
        const double T0_WALLIDLE = T0_WALL + 27.176; // + BPM*4
        const double T0_LOGO = 117.8; // T0_WALLIDLE + PHOTO_TIME*8
        const double PHOTO_TIME = 5.328; // 16 BPM

        /// <summary>
        /// Timer_Tick turns this off on entry and back on at the end, so ticks never overlap.
        /// </summary>
        HtmlTimer timer = new HtmlTimer();

        DateTime t0;
        Random rnd = new Random();
        Canvas prevPhoto;
        Canvas lights;

        public Page() { Loaded += Page_Loaded; }
        void Page_Loaded(object sender, EventArgs e) {
            timer.Interval = Constants.TIMER_INTERVAL;
            timer.Tick += Timer_Tick;
            timer.Enabled = true;
            t0 = DateTime.Now;

            Color red0 = Color.FromRgb(40, 50, 0);
            Color green0 = Color.FromRgb(30, 33, 22);
            Color red1 = Color.FromRgb(255, 0, 0x6e);
            Color green1 = Color.FromRgb(40, 165, 190);
            lights = FindName("lights") as Canvas;
            // Bars start at opacity 0 and only show once animateBars copies in the lights opacity;
            // canvas children draw in insertion order, so green covers red and the blobs cover
            // both.
            red = createBars(red0, red1, 0);
            green = createBars(green0, green1, 0);
            createBlobs();
        }
        int frames = 0;

        private void animateSilverlight(double alpha) {
            Canvas img = FindName("silver") as Canvas;
            // alpha 0 gives s≈76.9 (w≈9231 px) and alpha 1 gives s≈0.99 (w≈118 px), so the logo
            // shrinks toward 120 px as alpha grows.
            double s = 1 / (0.013 + alpha);
            double wx = CENTERX;
            double wy = CENTERY;
            double w = s * 120;
            double h = s * 120;
            // With w=h, blind exceeds 1 only when 512/w + 0.2 > 1, i.e. w < 640; at w=118 it
            // becomes 1/4.54≈0.22, so the second child is about 78% opaque.
            double blind = 256 / w + 256 / h; blind += 0.2;
            if (blind > 1) blind = 1 / blind; else blind = 1;
            if (blind < 0) blind = 0;
            img.SetValue(Canvas.LeftProperty, wx - w * 0.5);
            img.SetValue(Canvas.TopProperty, wy - h * 0.5);
            img.Children[0].SetValue(FrameworkElement.WidthProperty, w);
            img.Children[1].SetValue(FrameworkElement.WidthProperty, w);
            img.Children[0].SetValue(FrameworkElement.HeightProperty, h);
            img.Children[1].SetValue(FrameworkElement.HeightProperty, h);
            img.Children[1].SetValue(Canvas.OpacityProperty, 1 - blind);
            img.SetValue(Canvas.OpacityProperty, 1 - alpha * alpha);
        }

        private void animatePhoto(int i, double t) {
            Canvas photo = FindName("p" + i) as Canvas;
            prevPhoto = photo;
            // f = (1 - fraction)²: at the start of a period f=1 and s≈1.32, and near its end f→0
            // and s→54, so each photo zooms in over one period.
            double f = t - (int)t;
            f = 1 - f; f *= f;
            double s = 2.7 / (0.05 + 2 * f);
            double wx = CENTERX, wy = CENTERY - 192;
            double w = s * TILEW, h = s * TILEH;
            // Below w≈465 px blind is 1/(512/w - 0.1), e.g. 0.104 at w≈53, so the second child is
            // shown; above that it is hidden.
            double blind = 256 / w + 256 / h; blind -= 0.1;
            if (blind > 1) blind = 1 / blind; else blind = 1;
            if (blind < 0) blind = 0;
            photo.SetValue(Canvas.LeftProperty, wx - w * 0.5);
            photo.SetValue(Canvas.TopProperty, wy - h * 0.5);
            // alpha stays 1 until f < 0.05 (fraction above about 0.78) and then falls to 0, fading
            // the photo over the last fifth of its period.
            double alpha = 1 - clamp((1 - f - 0.95) * 20);
            TextBlock label = FindName("label") as TextBlock;
            label.Text = " data " + blind;
            photo.Children[0].SetValue(Canvas.OpacityProperty, alpha);
            photo.Children[1].SetValue(Canvas.OpacityProperty, alpha * (1 - blind));

            // Group children apply in order: shift by (-120,-50), rotate ±15° with sin(3t), then
            // scale by s.
            var tg = new TransformGroup();
            var xform = new ScaleTransform();
            var rot = new RotateTransform();
            var trans = new TranslateTransform();
            trans.X = -120; trans.Y = -50;
            xform.ScaleX = xform.ScaleY = s;
            rot.Angle = Math.Sin(t * 3) * 15;
            tg.Children.Add(trans); tg.Children.Add(rot); tg.Children.Add(xform);
            photo.RenderTransform = tg;
            photo.SetValue(Canvas.OpacityProperty, 1.0);
        }

        private void Timer_Tick(object sender, EventArgs e) {
            // Time comes from the audio position when available so the visuals stay in step with
            // the music.
            timer.Enabled = false;
            DateTime now = DateTime.Now;
            TimeSpan dt = now - t0;

            MediaElement mp3 = FindName("mp3") as MediaElement;
            TimeSpan audioPos = now - t0;
            if (mp3 != null) audioPos = mp3.Position;
            double t = audioPos.TotalSeconds;
            // Hiding the last photo before choosing a phase leaves only the current one visible
            // and clears the final photo once the logo phase begins.
            if (prevPhoto != null) {
                prevPhoto.SetValue(Canvas.OpacityProperty, 0.0);
                prevPhoto = null;
            }

            if (t < T0_WALL) {
                animateBars(red, lights.Opacity * 1.0,
                    5 + t * 1.33, 0.6, 1.7);
                animateBars(green, lights.Opacity * 0.6,
                    t, 0.5, 1);
                animateBlobs(t);
            } else if (t < T0_WALLIDLE) {
                // pass
            } else if (t < T0_LOGO) {
                // Counts photo periods since T0_WALLIDLE; t=86 gives 10.824/5.328≈2.03, showing p2
                // in its early zoom, and the modulo wraps the photo index after p7.
                double tphoto = (audioPos.TotalSeconds - T0_WALLIDLE) / PHOTO_TIME;
                animatePhoto((int)tphoto % PHOTO_COUNT, tphoto);
            } else {
                // alpha reaches 1 about 9.1 s (1/0.11) after T0_LOGO.
                animateSilverlight(clamp((t - T0_LOGO) * 0.11));
            }
            frames++;

            TextBlock label = FindName("label") as TextBlock;
            // Shows the frame count, the average wall-clock milliseconds per frame since load, and
            // the current time; frames is at least 1 here.
            label.Text = " f:" + frames + " " + (int)(dt.TotalMilliseconds / frames) + " " + t;
            timer.Enabled = true;
        }

        /// <summary>
        /// Limits t to the range 0..1.
        /// </summary>
        private double clamp(double t) {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            return t;
        }
        /// <summary>
        /// Keeps each bar with its own skew so animateBars can change the angle without allocating
        /// transforms.
        /// </summary>
        private struct SkewRectangle {
            public Rectangle rectangle;
            public SkewTransform skew;
        }
        SkewRectangle[] red;
        SkewRectangle[] green;
        SkewRectangle[] createBars(Color a0, Color a1, double opacity) {
            // Sixteen bars of Width/16, twice the canvas height, raised by CENTERY; the gradient
            // is a0 up to 0.25, a1 at 0.66, and a0 again at the bottom.
            var r = new SkewRectangle[16];
            double w = Width / r.Length;
            for (int i = 0; i < r.Length; ++i) {
                Rectangle rect = new Rectangle();
                LinearGradientBrush lgb = new LinearGradientBrush();
                lgb.StartPoint = new Point(0, 0);
                lgb.EndPoint = new Point(0, 1);
                GradientStop c0 = new GradientStop();
                c0.Color = a0; c0.Offset = 0.25;
                lgb.GradientStops.Add(c0);
                GradientStop c1 = new GradientStop();
                c1.Color = a1; c1.Offset = 0.66;
                lgb.GradientStops.Add(c1);
                GradientStop c2 = new GradientStop();
                c2.Color = a0; c2.Offset = 1.0;
                lgb.GradientStops.Add(c2);
                rect.Opacity = opacity;
                rect.Fill = lgb;
                rect.Width = w;
                rect.Height = Height * 2;
                SkewTransform skew = new SkewTransform();
                skew.CenterX = CENTERX / r.Length;
                rect.RenderTransform = skew;
                r[i].rectangle = rect;
                r[i].skew = skew;
                rect.SetValue(Canvas.LeftProperty, w * i);
                rect.SetValue(Canvas.TopProperty, -CENTERY);
                Children.Add(rect);
            }
            return r;
        }
        Ellipse[] blobs;
        void createBlobs() {
            blobs = new Ellipse[440];
            for (int i = 0; i < blobs.Length; ++i) {
                Ellipse e = new Ellipse();
                e.Fill = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                Children.Add(e);
                blobs[i] = e;
            }
        }
        void animateBlobs(double t) {
            t *= 0.1;
            // A fixed seed yields the same x, y and depth offset for each blob every frame, so
            // only t moves them and the motion stays continuous.
            Random rnd = new Random(0x1234567);
            // t becomes 1 - frac(t/10), a ten-second cycle that lowers each blob's depth z over
            // time.
            t -= (int)t; t = 1 - t;
            Canvas blobCanvas = FindName("blobs") as Canvas;
            double opacity = 0.15;
            if (blobCanvas != null) opacity *= blobCanvas.Opacity;
            if (opacity == 0) return;
            for (int i = 0; i < blobs.Length; ++i) {
                Ellipse e = blobs[i];
                double x = rnd.NextDouble() - 0.5;
                double y = rnd.NextDouble() - 0.5;
                double z = rnd.NextDouble() + t;
                // Offsets within 0.1 of the centre are doubled, pushing blobs away from the exact
                // middle.
                if (Math.Abs(x) < 0.1) x *= 2;
                if (Math.Abs(y) < 0.1) y *= 2;
                z -= (int)z;
                // z=0 gives s=100 (2200 px wide) and z near 1 gives s≈0.5 (about 11 px); opacity 1
                // - z² makes near blobs brightest, and positions spread outward as s grows.
                double s = 1 / (z * 2 + 0.01);
                e.Opacity = (1 - z * z) * opacity;
                e.Width = e.Height = s * 22;
                e.SetValue(Canvas.LeftProperty, CENTERX * x * s + CENTERX);
                e.SetValue(Canvas.TopProperty, CENTERX * y * s + CENTERY);
            }
        }

        void animateBars(SkewRectangle[] bars, double opacity, double d, double m, double s) {
            for (int i = 0; i < bars.Length; ++i) {
                Rectangle rect = bars[i].rectangle;
                SkewTransform skew = bars[i].skew;
                // Each bar advances the phase by sπ/16, so the row spans sπ radians; red uses
                // m=0.6, s=1.7 (±18° skew, ±77.6 px shift), green m=0.5, s=1 (±15°, ±110 px).
                skew.AngleY = Math.Cos(d) * 30 * m;
                double y = Math.Sin(d) * (220 * m / s);
                d += s * Math.PI / bars.Length;
                rect.Opacity = opacity;
                rect.RenderTransform = skew;
                rect.SetValue(Canvas.TopProperty, y - CENTERY);
            }
        }
    }

    public struct Constants {
        /// <summary>
        /// 50 ms between ticks gives at most 20 frames per second.
        /// </summary>
        public const int TIMER_INTERVAL = 50;
    }
}
