// FormsHost: a stand-in for the Android tablet and the Xamarin.Forms Android platform, which no machine
// here can run. It starts the app's own App as MainActivity does, raises Appearing and Disappearing as
// the Android renderers do, shows alerts, and offers the screen and the input (taps, text, scans) as
// text commands, one a line. The tests use the same host in-process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using PrileFen;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public static class Host
    {
        private static MainLoop _objLoop;
        private static readonly HashSet<Cell> _objAppearedCells = new HashSet<Cell>();

        /// <summary>
        /// Where the device's own output goes: alerts, sounds, the share sheet, crashes.
        /// </summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static App App { get; private set; }

        public static void Say(string strText)
        {
            Output.WriteLine(strText);
        }

        /// <summary>
        /// The platform, once a process: Forms' services on one main loop.
        /// </summary>
        public static void Start()
        {
            if (_objLoop != null)
            {
                return;
            }

            _objLoop = new MainLoop();
            _objLoop.Crashed += ex => Say("crash: " + ex);
            Device.PlatformServices = new PlatformServices(_objLoop);
            // The screen is a fixed tablet here, whereas Android reads the running device's
            // display.
            Device.Info = new TabletInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Host), Page.AlertSignalName, (page, args) =>
            {
                Say("alert: " + args.Title + ": " + args.Message + " [" + args.Cancel + "]");
                // Each alert is answered at once with false, as if its cancel button were pressed,
                // whereas Android keeps the dialog open until the user chooses.
                args.SetResult(false);
            });
        }

        /// <summary>
        /// What MainActivity does: a new App, its MainPage shown.
        /// </summary>
        public static App Launch()
        {
            Start();
            return Invoke(() =>
            {
                App = new App();
                NavigationPage objNav = (NavigationPage)App.MainPage;
                objNav.Pushed += (s, e) =>
                {
                    IReadOnlyList<Page> objStack = objNav.Navigation.NavigationStack;
                    objStack[objStack.Count - 2].SendDisappearing();
                    e.Page.IsPlatformEnabled = true;
                    e.Page.SendAppearing();
                };
                objNav.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    objNav.CurrentPage.SendAppearing();
                };
                // Set by hand here; on Android the platform marks a page as enabled when it
                // attaches the page's renderer.
                objNav.IsPlatformEnabled = objNav.CurrentPage.IsPlatformEnabled = true;
                objNav.SendAppearing();
                return App;
            });
        }

        public static T Invoke<T>(Func<T> func)
        {
            return _objLoop.Invoke(func);
        }

        public static Page CurrentPage
        {
            get { return Invoke(() => ((NavigationPage)App.MainPage).CurrentPage); }
        }

        /// <summary>
        /// Runs one command line and returns what the screen answers.
        /// </summary>
        public static string Execute(string strLine)
        {
            string[] strParts = strLine.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (strParts.Length == 0)
            {
                return "";
            }

            string strArg1 = strParts.Length > 1 ? strParts[1] : "";
            string strArg2 = strParts.Length > 2 ? strParts[2] : "";
            switch (strParts[0])
            {
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(strArg1, System.Globalization.CultureInfo.InvariantCulture)));
                    return "";
                case "show":
                    return Invoke(Show);
                case "tap":
                    return Invoke(() => Tap(strArg1));
                case "type":
                    return Invoke(() => Type(strArg1, strArg2));
                case "pick":
                    return Invoke(() => Pick(strArg1, int.Parse(strArg2)));
                case "back":
                    return Invoke(() => { ((NavigationPage)App.MainPage).SendBackButtonPressed(); return ""; });
                case "scan":
                    return Invoke(() => { App.BarcodeScanning(); App.BarcodeScanned(strArg1); return ""; });
                case "scaninfo":
                    return Invoke(() => { App.ScannerInfo(strArg1, strArg2); return ""; });
                case "battery":
                    return Invoke(() => { App.ScannerBatteryLevel(byte.Parse(strArg1)); return ""; });
                default:
                    return "commands: show, tap NAME, type NAME TEXT, pick NAME ROW, back, scan CODE, scaninfo DEVICE MESSAGE, battery N, wait SECONDS, quit";
            }
        }

        /// <summary>
        /// The top page's views by name: its fields (x:Name or built in code), else a button's Clicked handler.
        /// </summary>
        private static Dictionary<Element, string> Names(Page objPage)
        {
            Dictionary<Element, string> objNames = new Dictionary<Element, string>();
            for (Type t = objPage.GetType(); t != typeof(ContentPage); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(objPage) is Element objElement && !objNames.ContainsKey(objElement))
                    {
                        objNames[objElement] = f.Name;
                    }
                }
            }

            return objNames;
        }

        private static string NameOf(Element objElement, Dictionary<Element, string> objNames)
        {
            if (objNames.TryGetValue(objElement, out string strName))
            {
                return strName;
            }

            FieldInfo objClicked = objElement is Button ? typeof(Button).GetField("Clicked", BindingFlags.Instance | BindingFlags.NonPublic)
                : objElement is ImageButton ? typeof(ImageButton).GetField("Clicked", BindingFlags.Instance | BindingFlags.NonPublic) : null;
            Delegate objHandler = objClicked?.GetValue(objElement) as Delegate;
            return objHandler != null ? objHandler.GetInvocationList()[0].Method.Name : "";
        }

        private static IEnumerable<View> Children(Element objElement)
        {
            switch (objElement)
            {
                case ContentPage p: return p.Content != null ? new[] { p.Content } : new View[0];
                case ScrollView s: return s.Content != null ? new[] { s.Content } : new View[0];
                case SfListView _: return new View[0];
                case ContentView c: return c.Content != null ? new[] { c.Content } : new View[0];
                case Layout<View> l: return l.Children;
                default: return new View[0];
            }
        }

        private static IEnumerable<View> Walk(Element objElement)
        {
            foreach (View v in Children(objElement))
            {
                yield return v;
                foreach (View d in Walk(v))
                {
                    yield return d;
                }
            }
        }

        private static Element Find(string strName)
        {
            Page objPage = ((NavigationPage)App.MainPage).CurrentPage;
            Dictionary<Element, string> objNames = Names(objPage);
            Element objFound = Walk(objPage).FirstOrDefault(v => NameOf(v, objNames) == strName);
            if (objFound == null)
            {
                throw new ArgumentException("no " + strName + " on " + objPage.Title);
            }

            return objFound;
        }

        /// <summary>
        /// The rows of a list as the screen realises them, each cell raising Appearing once.
        /// </summary>
        private static List<View> Rows(View objList)
        {
            List<View> objRows = new List<View>();
            if (objList is ListView objListView)
            {
                foreach (Cell objCell in (IEnumerable)objListView.TemplatedItems)
                {
                    if (_objAppearedCells.Add(objCell))
                    {
                        // On Android a list raises Appearing again as cells scroll back into view;
                        // here a cell raises it only the first time it is listed.
                        objCell.SendAppearing();
                    }

                    objRows.Add(((ViewCell)objCell).View);
                }
            }
            else if (objList is SfListView objSfList && objSfList.Content is ScrollView objScroll)
            {
                objRows.AddRange(((Grid)objScroll.Content).Children);
            }

            return objRows;
        }

        private static string Texts(View objRow)
        {
            return string.Join(" | ", Walk(objRow).OfType<Label>().Select(l => l.Text));
        }

        private static string Show()
        {
            Page objPage = ((NavigationPage)App.MainPage).CurrentPage;
            Dictionary<Element, string> objNames = Names(objPage);
            StringBuilder objScreen = new StringBuilder("== " + objPage.Title + "\n");
            foreach (View v in Walk(objPage).Where(v => v.IsVisible))
            {
                string strName = NameOf(v, objNames);
                switch (v)
                {
                    case Label l:
                        objScreen.Append("label " + (strName != "" ? strName + " " : "") + (l.TextColor == Color.Red ? "(red) " : "") + "\"" + l.Text + "\"\n");
                        break;
                    case Entry e:
                        objScreen.Append("entry " + strName + " \"" + e.Text + "\"" + (e.IsEnabled ? "" : " (disabled)") + "\n");
                        break;
                    case Button _:
                    case ImageButton _:
                        objScreen.Append("button " + strName + (v.IsEnabled ? "" : " (disabled)") + "\n");
                        break;
                    case ListView _:
                    case SfListView _:
                        objScreen.Append("list " + strName + "\n");
                        int i = 0;
                        foreach (View objRow in Rows(v))
                        {
                            objScreen.Append("  " + i++ + ": " + Texts(objRow) + "\n");
                        }
                        break;
                }
            }

            return objScreen.ToString();
        }

        private static string Tap(string strName)
        {
            Element objElement = Find(strName);
            if (objElement is VisualElement objVisual && (!objVisual.IsEnabled || !objVisual.IsVisible))
            {
                // This is reported as text, whereas on Android a disabled or hidden control simply
                // ignores the touch.
                return strName + " is disabled or hidden";
            }

            switch (objElement)
            {
                // SendClicked fires Clicked and Command without the Pressed and Released events
                // that a real touch on Android also raises.
                case Button b: b.SendClicked(); break;
                case ImageButton ib: ib.SendClicked(); break;
                case View v:
                    foreach (TapGestureRecognizer objTap in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        objTap.SendTapped(v);
                    }
                    break;
            }

            return "";
        }

        private static string Type(string strName, string strText)
        {
            Entry objEntry = (Entry)Find(strName);
            if (!objEntry.IsEnabled)
            {
                return strName + " is disabled";
            }

            ((IVisualElementController)objEntry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            // The whole text arrives at once, so TextChanged fires a single time, where typing on
            // Android raises it for each keystroke.
            objEntry.Text = strText;
            objEntry.SendCompleted();
            ((IVisualElementController)objEntry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return "";
        }

        private static string Pick(string strName, int intRow)
        {
            View objList = (View)Find(strName);
            View objRow = Rows(objList)[intRow];
            if (objList is ListView objListView)
            {
                objListView.NotifyRowTapped(intRow, objListView.TemplatedItems[intRow]);
            }
            else if (Walk(objRow).OfType<Button>().FirstOrDefault() is Button objButton)
            {
                // A button laid over the cell takes the touch.
                objButton.SendClicked();
            }
            else
            {
                foreach (TapGestureRecognizer objTap in objRow.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    objTap.SendTapped(objRow);
                }
            }

            return "";
        }
    }
}
