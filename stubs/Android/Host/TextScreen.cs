// Stand-in for the screen of an Android phone running Xamarin.Forms: in place of the renderers, the page on top
// prints as a numbered list of its visible views, and commands read from the input tap, type, pick, toggle and
// set dates on them. Alerts and action sheets print and wait for their answer. What a phone shows outside the
// page (a notification, an opened link) prints as one line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class TextScreen
    {
        public static readonly TextScreen Current = new TextScreen();

        static readonly TimeSpan PrintInterval = TimeSpan.FromSeconds(1);

        readonly List<object> _alerts = new List<object>();
        readonly ConditionalWeakTable<Element, object> _renderers = new ConditionalWeakTable<Element, object>();
        List<View> _items = new List<View>();
        Activity _activity;
        Xamarin.Forms.Application _application;
        Page _shown;
        List<Page> _popups = new List<Page>();
        string _printed;
        DateTime _printedAt;

        // When a change held back (to avoid a flood of prints) is due to print.
        public DateTime PrintDue { get; private set; } = DateTime.MaxValue;

        public static void Outside(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }

        public void Load(Activity activity, Xamarin.Forms.Application application)
        {
            _activity = activity;
            _application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _alerts.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _alerts.Add(args));
        }

        // Shows the page on top and prints the screen when it changed; unless forced, at most once a second.
        public void Refresh(bool force)
        {
            if (_application == null)
            {
                return;
            }
            Update();
            var items = new List<View>();
            string text = Render(items);
            DateTime now = DateTime.UtcNow;
            if (text == _printed)
            {
                // the same screen, perhaps of new views
                _items = items;
                PrintDue = DateTime.MaxValue;
                return;
            }
            if (!force && now - _printedAt < PrintInterval)
            {
                PrintDue = _printedAt + PrintInterval;
                return;
            }
            Outside(text);
            _printed = text;
            _printedAt = now;
            _items = items;
            PrintDue = DateTime.MaxValue;
        }

        static IReadOnlyList<Page> ModalStack(Page main)
        {
            return main.Navigation.ModalStack;
        }

        static Page Leaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        // A popup (stubs/Rg.Plugins.Popup pushes it modally) lies over the page below without hiding it.
        static bool IsPopup(Page page)
        {
            for (Type type = page.GetType(); type != null; type = type.BaseType)
            {
                if (type.FullName == "Rg.Plugins.Popup.Pages.PopupPage")
                {
                    return true;
                }
            }
            return false;
        }

        // The page on top: the last popup or modal page, else the current page of the main page.
        Page Top()
        {
            Page main = _application.MainPage;
            if (main == null)
            {
                return null;
            }
            var modals = ModalStack(main);
            return modals.Count > 0 ? Leaf(modals[modals.Count - 1]) : Leaf(main);
        }

        // What the Android platform does for the pages it holds: they are platform-enabled (so alerts reach the
        // screen), a page or view with an [ExportRenderer] gets its renderer when it first shows, and a page that
        // comes into sight gets Appearing while the one it hides gets Disappearing. A popup hides nothing.
        void Update()
        {
            Page main = _application.MainPage;
            if (main == null)
            {
                return;
            }
            var modals = ModalStack(main);
            Enable(main);
            foreach (var page in main.Navigation.NavigationStack.Concat(modals))
            {
                Enable(page);
            }
            Page shown = Leaf(main);
            var popups = new List<Page>();
            foreach (var modal in modals)
            {
                if (IsPopup(modal))
                {
                    popups.Add(modal);
                }
                else
                {
                    shown = Leaf(modal);
                    popups.Clear();
                }
            }
            foreach (var popup in _popups.Where(p => !popups.Contains(p)))
            {
                popup.SendDisappearing();
            }
            if (shown != _shown)
            {
                if (_shown != null)
                {
                    _shown.SendDisappearing();
                }
                _shown = shown;
                Show(shown);
            }
            foreach (var popup in popups.Where(p => !_popups.Contains(p)))
            {
                Show(popup);
            }
            _popups = popups;
            foreach (var page in popups.Concat(new[] { shown }))
            {
                Attach(page);
            }
        }

        // The views of a page on screen get their renderers, once each.
        void Attach(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                object renderer;
                if (child is View view && !_renderers.TryGetValue(view, out renderer))
                {
                    // Only views with a registered renderer get one here, and it is never laid
                    // out, drawn or disposed; on Android every view gets a renderer, and those of
                    // removed pages are disposed.
                    renderer = Registrar.Registered.GetHandlerForObject<IElementRenderer>(view, _activity);
                    _renderers.Add(view, renderer);
                    if (renderer != null)
                    {
                        ((IElementRenderer)renderer).SetElement(view);
                    }
                }
                Attach(child);
            }
        }

        void Show(Page page)
        {
            Enable(page);
            object renderer;
            if (!_renderers.TryGetValue(page, out renderer))
            {
                renderer = Registrar.Registered.GetHandlerForObject<IElementRenderer>(page, _activity);
                _renderers.Add(page, renderer);
                if (renderer != null)
                {
                    ((IElementRenderer)renderer).SetElement(page);
                }
            }
            page.SendAppearing();
        }

        static void Enable(Page page)
        {
            var controller = (IVisualElementController)page;
            if (!controller.IsPlatformEnabled)
            {
                controller.IsPlatformEnabled = true;
            }
        }

        string Render(List<View> items)
        {
            var text = new StringBuilder();
            if (_alerts.Count > 0)
            {
                text.AppendLine("--- alert ---");
                // Only the oldest pending alert prints and takes answers; on Android a later
                // dialog opens over an earlier one.
                var alert = _alerts[0] as AlertArguments;
                var sheet = _alerts[0] as ActionSheetArguments;
                string title = alert != null ? alert.Title : sheet.Title;
                if (!string.IsNullOrEmpty(title))
                {
                    text.AppendLine(title);
                }
                if (alert != null && !string.IsNullOrEmpty(alert.Message))
                {
                    text.AppendLine(alert.Message);
                }
                int n = 1;
                foreach (string button in AlertButtons(_alerts[0]))
                {
                    text.AppendLine(n++ + ". " + button);
                }
                return text.ToString().TrimEnd('\n');
            }
            Page top = Top();
            if (top == null)
            {
                return "--- (no page) ---";
            }
            text.Append("--- ").Append(IsPopup(top) ? "popup " : "").Append(top.GetType().Name);
            if (!string.IsNullOrEmpty(top.Title))
            {
                text.Append(": ").Append(top.Title);
            }
            text.AppendLine(" ---");
            Walk(top, items, text);
            return text.ToString().TrimEnd('\n');
        }

        static IEnumerable<string> AlertButtons(object alert)
        {
            var buttons = new List<string>();
            if (alert is AlertArguments a)
            {
                if (a.Accept != null)
                {
                    buttons.Add(a.Accept);
                }
                buttons.Add(a.Cancel);
            }
            else
            {
                var sheet = (ActionSheetArguments)alert;
                if (sheet.Buttons != null)
                {
                    buttons.AddRange(sheet.Buttons.Where(b => b != null));
                }
                if (sheet.Destruction != null)
                {
                    buttons.Add(sheet.Destruction);
                }
                if (sheet.Cancel != null)
                {
                    buttons.Add(sheet.Cancel);
                }
            }
            return buttons;
        }

        static void Walk(Element element, List<View> items, StringBuilder text)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                var visual = child as VisualElement;
                if (visual == null || !visual.IsVisible)
                {
                    continue;
                }
                var view = child as View;
                string line = view == null ? null : Describe(view);
                // A grid made only of images (a number drawn as digit images, a row of indicators)
                // prints as one unnumbered line of their file names.
                var pictures = view is Grid && line == null ? Pictures(view) : null;
                if (pictures != null && pictures.Count > 0)
                {
                    text.Append("   images: ").AppendLine(string.Join(" ", pictures));
                    continue;
                }
                if (line != null)
                {
                    items.Add(view);
                    text.Append(items.Count).Append(". ").AppendLine(line);
                }
                Walk(child, items, text);
            }
        }

        static string Describe(View view)
        {
            string disabled = view.IsEnabled ? "" : " (disabled)";
            switch (view)
            {
                case Button button:
                    return "button: " + (string.IsNullOrEmpty(button.Text) ? FileOf(button.ImageSource) : button.Text) + disabled;
                case Label label:
                    string labelText = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    return string.IsNullOrWhiteSpace(labelText) ? null : "label: " + labelText.Replace("\n", " / ");
                case Entry entry:
                    string entryText = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    return "entry: " + entry.Placeholder + " = " + entryText + disabled;
                case Picker picker:
                    var pickerItems = new List<string>();
                    for (int i = 0; i < picker.Items.Count; i++)
                    {
                        pickerItems.Add(i + " " + picker.Items[i]);
                    }
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    return "picker: " + picker.Title + " [" + string.Join(" | ", pickerItems) + "] = " + selected + disabled;
                case Switch toggle:
                    return "switch: " + (toggle.IsToggled ? "on" : "off") + disabled;
                case Stepper stepper:
                    return "stepper: " + stepper.Value.ToString(CultureInfo.InvariantCulture) + " (" + stepper.Minimum.ToString(CultureInfo.InvariantCulture) + ".." + stepper.Maximum.ToString(CultureInfo.InvariantCulture) + ")" + disabled;
                case DatePicker date:
                    return "date: " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + disabled;
            }
            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                var source = view.GetType().GetProperty("Source", typeof(ImageSource));
                if (source != null)
                {
                    return "image: " + FileOf((ImageSource)source.GetValue(view));
                }
                // a tappable frame or header without a picture of its own shows as the images it holds
                var icons = Images(view);
                if (icons.Count > 0)
                {
                    return "image: " + string.Join(" ", icons);
                }
            }
            return null;
        }

        static List<string> Images(Element element)
        {
            var files = new List<string>();
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>().Where(v => v.IsVisible))
            {
                if (child is Image image)
                {
                    files.Add(FileOf(image.Source));
                }
                files.AddRange(Images(child));
            }
            return files;
        }

        // The file names of the visible images a view is made of, in order; null when it holds anything else.
        static List<string> Pictures(View view)
        {
            if (view is Image image)
            {
                return view.GestureRecognizers.Count == 0 ? new List<string> { FileOf(image.Source) } : null;
            }
            if (!(view is Layout) || view.GestureRecognizers.Count > 0)
            {
                return null;
            }
            var files = new List<string>();
            foreach (var child in ((IElementController)view).LogicalChildren.OfType<View>().Where(v => v.IsVisible))
            {
                var inner = Pictures(child);
                if (inner == null)
                {
                    return null;
                }
                files.AddRange(inner);
            }
            return files;
        }

        static readonly ConditionalWeakTable<ImageSource, object> LoadedStreams = new ConditionalWeakTable<ImageSource, object>();

        static string FileOf(ImageSource source)
        {
            // As Android's image renderer does, an image from a stream is read once when it is first shown
            // (the app's stream factory runs then); the bytes are not drawn.
            if (source is StreamImageSource streamSource && streamSource.Stream != null && !LoadedStreams.TryGetValue(source, out _))
            {
                LoadedStreams.Add(source, null);
                streamSource.Stream(System.Threading.CancellationToken.None).ContinueWith(read => read.Result?.Dispose(), System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
            }
            return (source as FileImageSource)?.File ?? source?.ToString() ?? "";
        }

        // Runs one command; true with the seconds for `wait`.
        public bool Execute(string command, out double seconds)
        {
            seconds = 0;
            Outside("> " + command);
            string[] parts = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return false;
            }
            string verb = parts[0];
            if (verb == "quit")
            {
                MainLoop.Quit();
                return false;
            }
            if (verb == "wait")
            {
                if (parts.Length > 1 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return true;
                }
                Outside("[screen] wait SECONDS");
                return false;
            }
            if (verb == "back")
            {
                Back();
                return false;
            }
            if (verb == "push")
            {
                Push(parts.Length > 1 ? command.Trim().Substring(5) : "");
                return false;
            }
            int n;
            if (parts.Length < 2 || !int.TryParse(parts[1], out n))
            {
                Outside("[screen] commands: tap N, type N TEXT, pick N INDEX, toggle N, date N YYYY-MM-DD, back, wait SECONDS, push TEXT, quit");
                return false;
            }
            string arg = parts.Length > 2 ? parts[2] : "";
            if (_alerts.Count > 0)
            {
                if (verb == "tap")
                {
                    Answer(n);
                }
                else
                {
                    Outside("[screen] answer the alert: tap N");
                }
                return false;
            }
            if (n < 1 || n > _items.Count)
            {
                Outside("[screen] no item " + n);
                return false;
            }
            View view = _items[n - 1];
            if (!view.IsEnabled)
            {
                Outside("[screen] item " + n + " is disabled");
                return false;
            }
            switch (verb)
            {
                case "tap":
                    Tap(view);
                    break;
                case "type":
                    if (view is Entry entry)
                    {
                        // The whole text arrives in one assignment and Completed is always sent;
                        // on a phone each keystroke changes Text, and Completed fires only on the
                        // keyboard's done key.
                        entry.Text = arg;
                        ((IEntryController)entry).SendCompleted();
                    }
                    else
                    {
                        Outside("[screen] item " + n + " is not an entry");
                    }
                    break;
                case "pick":
                    int index;
                    if (view is Picker picker && int.TryParse(arg, out index))
                    {
                        picker.SelectedIndex = index;
                    }
                    else
                    {
                        Outside("[screen] pick N INDEX on a picker");
                    }
                    break;
                case "toggle":
                    if (view is Switch toggle)
                    {
                        toggle.IsToggled = !toggle.IsToggled;
                    }
                    else
                    {
                        Outside("[screen] item " + n + " is not a switch");
                    }
                    break;
                case "date":
                    DateTime date;
                    if (view is DatePicker picker2 && DateTime.TryParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        picker2.Date = date;
                    }
                    else
                    {
                        Outside("[screen] date N YYYY-MM-DD on a date picker");
                    }
                    break;
                default:
                    Outside("[screen] unknown command " + verb);
                    break;
            }
            return false;
        }

        // A button clicks; any other view passes the tap to its own tap gestures, else to the nearest
        // enclosing view that has some.
        static void Tap(View view)
        {
            // A button gets only Clicked here; on Android a touch also sends Pressed and Released
            // around the click.
            if (view is Button button)
            {
                ((IButtonController)button).SendClicked();
                return;
            }
            for (Element element = view; element != null; element = element.Parent)
            {
                if (element is View target)
                {
                    var taps = target.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                    {
                        // Every tap gesture fires on one tap here, whatever its
                        // NumberOfTapsRequired; on Android a recognizer asking for two taps fires
                        // only on a double tap.
                        foreach (var tap in taps)
                        {
                            tap.SendTapped(target);
                        }
                        return;
                    }
                }
            }
            Outside("[screen] nothing happens");
        }

        void Answer(int n)
        {
            object alert = _alerts[0];
            var buttons = AlertButtons(alert).ToList();
            if (n < 1 || n > buttons.Count)
            {
                Outside("[screen] no button " + n);
                return;
            }
            _alerts.RemoveAt(0);
            if (alert is AlertArguments a)
            {
                a.SetResult(a.Accept != null && n == 1);
            }
            else
            {
                ((ActionSheetArguments)alert).SetResult(buttons[n - 1]);
            }
        }

        // The hardware back key: it closes an alert; else the page on top handles it, or Forms pops it.
        void Back()
        {
            if (_alerts.Count > 0)
            {
                object alert = _alerts[0];
                _alerts.RemoveAt(0);
                if (alert is AlertArguments a)
                {
                    a.SetResult(false);
                }
                else
                {
                    var sheet = (ActionSheetArguments)alert;
                    sheet.SetResult(sheet.Cancel);
                }
                return;
            }
            Page main = _application.MainPage;
            var modals = ModalStack(main);
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
                return;
            }
            if (!main.SendBackButtonPressed())
            {
                Outside("[app] closed by back");
                _application.SendSleep();
                MainLoop.Quit();
            }
        }

        // Tells the push stand-in (stubs/Plugin.PushNotification) to deliver a notification.
        static void Push(string text)
        {
            var push = Type.GetType("Plugin.PushNotification.CrossPushNotification, Plugin.PushNotification");
            if (push == null)
            {
                Outside("[screen] no push stand-in");
                return;
            }
            push.GetMethod("Deliver").Invoke(null, new object[] { text });
        }
    }
}
