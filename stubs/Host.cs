// Stand-in for the Silverlight browser plug-in: loads a page's XAML, creates the class that its x:Class names,
// raises Loaded, then runs the page's timers and prints the text of its "label" once a second. Draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Silverlight {
    public class Host {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        readonly List<HtmlTimer> timers = new List<HtmlTimer>();
        public readonly Canvas Root;

        // x:Class reads "Class;assembly=path", the path relative to the XAML file.
        public Host(string xamlPath) {
            XElement xaml = XElement.Load(xamlPath);
            string[] xclass = ((string)xaml.Attribute(X + "Class")).Split(";assembly=");
            string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(xamlPath)), xclass[1]);
            HtmlTimer.Created = timers;
            Root = (Canvas)Assembly.LoadFrom(assembly).CreateInstance(xclass[0]);
            Root.Names = new Dictionary<string, object>();
            Add(Root, xaml);
            Root.RaiseLoaded();
            HtmlTimer.Created = null;
        }

        void Add(FrameworkElement element, XElement xaml) {
            foreach (XAttribute attribute in xaml.Attributes()) {
                if (attribute.Name == X + "Name") Root.Names[attribute.Value] = element;
                else if (!attribute.IsNamespaceDeclaration && attribute.Name != X + "Class") {
                    PropertyInfo property = element.GetType().GetProperty(attribute.Name.LocalName);
                    property.SetValue(element, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in xaml.Elements()) {
                Type type = typeof(Host).Assembly.GetTypes().Single(t => t.Name == child.Name.LocalName);
                var childElement = (FrameworkElement)Activator.CreateInstance(type);
                Add(childElement, child);
                ((Canvas)element).Children.Add(childElement);
            }
        }

        // One turn of the timer loop: each enabled timer ticks.
        public void Turn() {
            foreach (HtmlTimer timer in timers)
                if (timer.Enabled) timer.RaiseTick();
        }

        public void Run() {
            DateTime print = DateTime.Now;
            while (true) {
                Turn();
                if (DateTime.Now >= print) {
                    Console.WriteLine(((TextBlock)Root.FindName("label")).Text);
                    print = print.AddSeconds(1);
                }
                Thread.Sleep(timers.Min(timer => timer.Interval));
            }
        }

        static void Main(string[] args) { new Host(args[0]).Run(); }
    }
}
