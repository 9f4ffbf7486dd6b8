// What Android draws and what a user does with it: the host lays the current page out on a
// phone-sized screen, creates the registered renderers of the elements on it (making the item
// views of lists from their templates, as Android's renderers do), prints the screen as text and
// delivers taps, typing and the other commands to the views they reach.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Activity = Android.App.Activity;
using Android.Content.PM;
using Stubs.Devices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Stubs.AndroidHost
{
    public sealed partial class Host
    {
        /// <summary>
        /// The screen is fixed at 360 by 640 units for every device, with 56 taken off for the
        /// toolbar of a navigation page; on Android the size comes from the device's display.
        /// </summary>
        private const double ScreenWidth = 360, ScreenHeight = 640, ToolbarHeight = 56;

        /// <summary>How long a long press holds the finger down, in milliseconds.</summary>
        private const int LongPressHold = 1000;

        private readonly ConditionalWeakTable<Element, List<View>> _itemViews = new();
        private readonly ConditionalWeakTable<Cell, View> _cellViews = new();
        private readonly ConditionalWeakTable<object, HashSet<object>> _replacedItems = new();
        private readonly ConcurrentBag<string> _output = new();
        private readonly BlockingCollection<(Activity Activity, string[] Permissions, int RequestCode)> _permissionRequests = new();
        private readonly BlockingCollection<(Activity Activity, Android.Content.Intent Intent, int RequestCode)> _resultRequests = new();
        private readonly List<(string Kind, string Text, Element Element, object Target)> _items = new();
        private Page _shownPage;
        private string _shownClipboard;

        /// <summary>Runs one command and returns the screen after it (or what went wrong).</summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException($"`{parts[0]}` needs more arguments");
            string Rest(int i) => string.Join(' ', line.Trim().Split(' ', i + 1, StringSplitOptions.RemoveEmptyEntries).Skip(i));
            try
            {
                switch (parts[0])
                {
                    case "tap": UiThread.Run(() => Tap(Find(Rest(1)), false)); break;
                    case "longpress": UiThread.Run(() => Tap(Find(Rest(1)), true)); break;
                    case "type": UiThread.Run(() => Type(Find(Arg(1)), parts.Length > 2 ? parts[2] : "")); break;
                    case "enter": UiThread.Run(() => Enter(Find(Rest(1)))); break;
                    case "pick": UiThread.Run(() => Pick(Find(Arg(1)), Arg(2))); break;
                    // The date is set straight on the Forms element, without the date dialog that
                    // Android's date picker renderer opens when the field is tapped.
                    case "date": UiThread.Run(() => ((DatePicker)Find(Arg(1)).Element).Date = DateTime.ParseExact(Arg(2), "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                    case "time": UiThread.Run(() => ((TimePicker)Find(Arg(1)).Element).Time = TimeSpan.ParseExact(Arg(2), "hh\\:mm", CultureInfo.InvariantCulture)); break;
                    case "refresh": UiThread.Run(() => Refresh(Find(Rest(1)))); break;
                    case "scroll": UiThread.Run(() => Scroll(Find(Rest(1)))); break;
                    case "answer": Answer(Rest(1)); break;
                    case "signin": SignIn(Result.Ok, new Android.Content.Intent("submit").PutExtra("username", Arg(1)).PutExtra("password", parts.Length > 2 ? parts[2] : "")); break;
                    case "back": Back(); break;
                    case "up": UiThread.Run(Up); break;
                    case "key": Key(Arg(1), Arg(2)); break;
                    case "scan": Scan(Rest(1)); break;
                    case "rfid": Rfid(Arg(1), parts.Length > 2 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : -60); break;
                    case "camera": if (!Camera.Deliver(Rest(1))) throw new InvalidOperationException("The camera is not open"); break;
                    case "push": Push(Values(Rest(1))); break;
                    case "notification": TapNotification(); break;
                    case "link": Link(Rest(1)); break;
                    case "network": AndroidSystem.Network = Arg(1) is "wifi" or "mobile" or "none" ? parts[1] : throw new ArgumentException("`network` is wifi, mobile or none"); break;
                    case "pause": case "resume": Lifecycle(parts[0]); break;
                    case "wait": System.Threading.Thread.Sleep(int.Parse(Arg(1), CultureInfo.InvariantCulture)); break;
                    case "screen": break;
                    case "log": return string.Concat(Logcat().Select(l => l + "\n"));
                    case "quit": Ended = true; return "";
                    default: return $"unknown command `{parts[0]}`\n";
                }
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or FormatException or KeyNotFoundException or InvalidCastException)
            {
                return $"error: {ex.Message}\n";
            }
            return Screen();
        }

        /// <summary>KEY=VALUE pairs apart by spaces; a value in double quotes keeps its spaces.</summary>
        public static Dictionary<string, string> Values(string text) =>
            System.Text.RegularExpressions.Regex.Matches(text, "(\\S+?)(?:=(?:\"([^\"]*)\"|(\\S*)))?(?=\\s|$)")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);

        /// <summary>The app's log lines since the last call, as logcat shows them.</summary>
        private static IEnumerable<string> Logcat()
        {
            while (AndroidSystem.Log.TryDequeue(out var line))
                yield return line;
        }

        /// <summary>Waits for the app to be idle (its frames drawn) and prints the screen.</summary>
        public string Screen()
        {
            WaitIdle();
            var text = UiThread.Run(Render);
            if (AndroidSystem.Killed || _activity?.IsFinishing == true)
            {
                Ended = true;
                text += AndroidSystem.Killed ? "(the app's process ended)\n" : "(the activity finished)\n";
            }
            return text;
        }

        private Page TopPage()
        {
            var root = Xamarin.Forms.Application.Current?.MainPage;
            if (root == null)
                return null;
            var modal = root.Navigation.ModalStack.LastOrDefault();
            var page = modal ?? root;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        /// <summary>
        /// A frame: when the top page changes, the old one disappears (its renderers disposed if it
        /// left the navigation), the new one is rendered and laid out and then appears; then the
        /// screen is laid out and rendered.
        /// </summary>
        private void Frame()
        {
            var page = TopPage();
            if (page != _shownPage)
            {
                var old = _shownPage;
                _shownPage = page;
                old?.SendDisappearing();
                if (old != null && !IsNavigated(old))
                    DisposeRenderers(old);
                LayOut();
                page?.SendAppearing();
            }
            LayOut();
        }

        /// <summary>Whether the page is still the root, on a navigation stack or on the modal stack.</summary>
        private static bool IsNavigated(Page page)
        {
            var root = Xamarin.Forms.Application.Current?.MainPage;
            return root != null && (page == root || root.Navigation.ModalStack.Contains(page)
                || new[] { root }.Concat(root.Navigation.ModalStack).OfType<NavigationPage>().Any(n => n.Navigation.NavigationStack.Contains(page)));
        }

        private void DisposeRenderers(Element element)
        {
            var children = element is ListView or CollectionView ? _itemViews.TryGetValue(element, out var items) ? items : new List<View>() : Children(element);
            foreach (var child in children.ToList())
                DisposeRenderers(child);
            if (element is VisualElement visual)
                Platform.GetRenderer(visual)?.Dispose();
        }

        private void LayOut()
        {
            var root = Xamarin.Forms.Application.Current?.MainPage;
            if (root != null)
            {
                var shownRoot = root.Navigation.ModalStack.LastOrDefault() ?? root;
                shownRoot.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight - (shownRoot is NavigationPage ? ToolbarHeight : 0)));
                RenderTree(shownRoot, 0, 0);
            }
            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
            {
                popup.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
                RenderTree(popup, 0, 0);
            }
        }

        private string Render()
        {
            _items.Clear();
            var sb = new StringBuilder();
            var root = Xamarin.Forms.Application.Current?.MainPage;
            var page = TopPage();
            if (root != null)
            {
                if (page != null)
                {
                    sb.Append("== ").Append(page.Title).Append(" ==\n");
                    var toolbar = page.ToolbarItems.Where(t => t.IsEnabled).ToList();
                    if (toolbar.Count > 0)
                        sb.Append("toolbar: ").Append(string.Join(" ", toolbar.Select(t => $"[{Item("toolbar", string.IsNullOrEmpty(t.Text) ? Source(t.IconImageSource) : t.Text, page, t)}]"))).Append('\n');
                    Print(page, sb, 0);
                }
            }

            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
            {
                sb.Append("-- popup --\n");
                Print(popup, sb, 1);
            }

            List<object> dialogs;
            lock (FormsAppCompatActivity.Dialogs)
                dialogs = FormsAppCompatActivity.Dialogs.ToList();
            foreach (var dialog in dialogs)
                sb.Append(dialog switch
                {
                    AlertArguments a => $"alert: {a.Title} | {a.Message} | {string.Join(" ", new[] { a.Accept, a.Cancel }.Where(b => b != null).Select(b => $"[{b}]"))}\n",
                    ActionSheetArguments s => $"action sheet: {s.Title} | {string.Join(" ", s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null).Select(b => $"[{b}]"))}\n",
                    PromptArguments p => $"prompt: {p.Title} | {p.Message} | ({p.Placeholder}) {p.InitialValue} [{p.Accept}] [{p.Cancel}]\n",
                    _ => ""
                });
            if (_permissionRequests.Count > 0)
                sb.Append($"permission: allow {AndroidSystem.PackageName} {string.Join(", ", _permissionRequests.First().Permissions.Select(p => p.Split('.').Last()))}? [Allow] [Deny]\n");
            if (_resultRequests.Count > 0)
                sb.Append($"sign-in page: {_resultRequests.First().Intent.Data} | [user name] [password]\n");
            if (Camera.IsWaiting)
                sb.Append("camera: waiting for a picture (camera FILE)\n");
            foreach (var notification in AndroidSystem.Notifications)
                sb.Append("notification: ").Append(notification.Title).Append(" | ").Append(notification.Text).Append('\n');
            if (AndroidSystem.Clipboard != _shownClipboard)
                sb.Append("clipboard: ").Append(_shownClipboard = AndroidSystem.Clipboard).Append('\n');
            while (AndroidSystem.Announcements.TryDequeue(out var announcement))
                sb.Append("announced: ").Append(announcement).Append('\n');
            while (AndroidSystem.Toasts.TryDequeue(out var toast))
                sb.Append("toast: ").Append(toast).Append('\n');
            while (AndroidSystem.Sounds.TryDequeue(out var sound))
                sb.Append("sound: ").Append(sound.Substring(sound.IndexOf('/') + 1)).Append('\n');
            while (AndroidSystem.StartedActivities.TryDequeue(out var intent))
                sb.Append("started: ").Append(intent).Append('\n');
            foreach (var line in _output)
                sb.Append(line).Append('\n');
            _output.Clear();
            return sb.ToString();
        }

        /// <summary>
        /// Creates the renderers registered for the elements on screen, once each, and lays their
        /// native views out where Forms put the elements (in pixels).
        /// </summary>
        private void RenderTree(Element element, double x, double y)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                if (Platform.GetRenderer(visual) == null)
                    Platform.CreateRendererWithContext(visual, _activity);
                x += visual.X;
                y += visual.Y;
                var density = AndroidSystem.Density;
                // Each native view is laid out at absolute screen coordinates, found by adding up
                // the Forms offsets of its ancestors and multiplying by the density. Android's
                // View.layout takes coordinates relative to the parent, and Android runs the
                // measure and layout passes itself from the window's root.
                Platform.GetRenderer(visual)?.View.Layout((int)(x * density), (int)(y * density), (int)((x + visual.Width) * density), (int)((y + visual.Height) * density));
            }
            foreach (var child in Children(element))
                RenderTree(child, x, y);
        }

        private IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView listView:
                    return ItemViews(listView, ((ITemplatedItemsView<Cell>)listView).TemplatedItems.Select(cell => CellView(listView, cell)).ToList());
                case CollectionView collectionView:
                    return CollectionItemViews(collectionView);
                case NavigationPage navigationPage:
                    return navigationPage.CurrentPage == null ? Enumerable.Empty<Element>() : new[] { navigationPage.CurrentPage };
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        /// <summary>The view of a list's cell, made once through the cell renderer registered for it.</summary>
        private View CellView(ListView list, Cell cell) => _cellViews.GetValue(cell, c =>
        {
            // A null convertView is passed, so no cell view is ever reused; Android's list adapter
            // hands back scrolled-off rows to be rebound.
            CellFactory.GetCell(c, null, Platform.GetRenderer(list)?.View as Android.Views.ViewGroup, _activity, list);
            return (c as ViewCell)?.View ?? new Label { Text = (c as TextCell)?.Text };
        });

        /// <summary>
        /// The item views of a collection, made from its template as the adapter binds them: an
        /// item keeps its view until the collection reports it replaced.
        /// </summary>
        private IEnumerable<Element> CollectionItemViews(CollectionView list)
        {
            var items = (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
            var replaced = list.ItemsSource == null ? new HashSet<object>() : _replacedItems.GetValue(list.ItemsSource, itemsSource =>
            {
                var set = new HashSet<object>();
                if (itemsSource is System.Collections.Specialized.INotifyCollectionChanged source)
                    source.CollectionChanged += (_, e) =>
                    {
                        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                            foreach (var item in e.NewItems)
                                set.Add(item);
                    };
                return set;
            });
            var old = _itemViews.TryGetValue(list, out var views) ? views : new List<View>();
            // Each frame reads the lists: unless an item came or went or was replaced, the views stay.
            if (replaced.Count == 0 && old.Select(v => v.BindingContext).SequenceEqual(items))
                return old;
            // Every item gets a view at once, on screen or not. Android's RecyclerView binds views
            // only for the items in view and reuses those that scroll off.
            var made = items.Select(item => !replaced.Contains(item) && old.FirstOrDefault(v => v.BindingContext == item) is { } view ? view : ItemView(list, item)).ToList();
            replaced.Clear();
            return ItemViews(list, made);
        }

        /// <summary>The item views of a list, laid out at the list's width when they change.</summary>
        private IEnumerable<Element> ItemViews(View list, List<View> views)
        {
            if (_itemViews.TryGetValue(list, out var old) && old.SequenceEqual(views))
                return old;
            foreach (var view in views)
            {
                view.Parent ??= list;
                // Every item view is placed at the top of the list, at y 0, not stacked one below
                // the other as Android's lists place their rows.
                view.Layout(new Rectangle(0, 0, list.Width > 0 ? list.Width : ScreenWidth, view.Measure(list.Width > 0 ? list.Width : ScreenWidth, double.PositiveInfinity).Request.Height));
            }
            _itemViews.AddOrUpdate(list, views);
            return views;
        }

        private static View ItemView(ItemsView itemsView, object item)
        {
            var template = itemsView.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, itemsView);
            var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }

        private string Item(string kind, string text, Element element, object target = null)
        {
            _items.Add((kind, text, element, target));
            return $"{_items.Count} {text}";
        }

        private static bool IsTappable(Element element) =>
            element is VisualElement visual && (Platform.GetRenderer(visual)?.View.ListensToTouches == true || (visual as View)?.GestureRecognizers.Count > 0);

        private static bool IsInput(Element element) =>
            element is InputView or Picker or DatePicker or TimePicker or Switch or CheckBox or Button or ImageButton or ListView or CollectionView;

        private void Print(Element element, StringBuilder sb, int depth)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            var line = Describe(element);
            var descend = line == null || element is ListView or CollectionView or RefreshView;
            if (line == null && IsTappable(element))
            {
                var inner = Flatten(element).ToList();
                if (!inner.Skip(1).Any(e => IsTappable(e) || IsInput(e)))
                {
                    string Texts(Func<Element, bool> which) => string.Join(" ", inner.Where(which).Select(Text).Where(t => !string.IsNullOrEmpty(t)));
                    var texts = Texts(e => e is not Xamarin.Forms.Image);
                    var spoken = Platform.GetRenderer((VisualElement)element)?.View.ContentDescription;
                    line = ("tile", texts.Length == 0 ? spoken ?? AutomationProperties.GetName(element) ?? Texts(e => e is Xamarin.Forms.Image)
                        : spoken?.StartsWith(texts + ", ") == true ? $"{texts} ({spoken.Substring(texts.Length + 2)})" : texts);
                    descend = false;
                }
            }
            if (line is var (kind, text))
            {
                Item(kind, text, element);
                sb.Append(' ', depth * 2).Append($"{_items.Count} {kind} {text}").Append(Disabled(element) ? " (disabled)" : "").Append('\n');
            }
            if (descend)
                foreach (var child in OnScreenOrder(Children(element)))
                    Print(child, sb, depth + (line == null ? 0 : 1));
        }

        /// <summary>Views top to bottom, then left to right, as a reader of the screen meets them.</summary>
        private static IEnumerable<Element> OnScreenOrder(IEnumerable<Element> children) =>
            children.Select((c, i) => (c, i)).OrderBy(p => (p.c as VisualElement)?.Y ?? 0).ThenBy(p => (p.c as VisualElement)?.X ?? 0).ThenBy(p => p.i).Select(p => p.c);

        private static bool Disabled(Element element) => element is VisualElement { IsEnabled: false };

        private IEnumerable<Element> Flatten(Element element) =>
            new[] { element }.Concat(OnScreenOrder(Children(element)).Where(c => c is not VisualElement { IsVisible: false }).SelectMany(Flatten));

        private static string Text(Element element) => Describe(element)?.Text;

        private static string Source(ImageSource source) => source switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            null => null,
            _ => source.ToString()
        };

        /// <summary>How a view shows on the screen: its kind and its text, value or placeholder; null for layouts.</summary>
        private static (string Kind, string Text)? Describe(Element element) => element switch
        {
            Label l => ("label", l.Text ?? l.FormattedText?.ToString() ?? ""),
            Button b => ("button", b.Text ?? Source(b.ImageSource) ?? ""),
            ImageButton b => ("button", Source(b.Source) ?? ""),
            Entry e => ("entry", Field(e.IsPassword && !string.IsNullOrEmpty(e.Text) ? new string('•', e.Text.Length) : e.Text, e.Placeholder) + (e.IsReadOnly ? " (read-only)" : "") + (e.IsFocused ? " (focused)" : "")),
            Editor e => ("editor", Field(e.Text, e.Placeholder) + (e.IsReadOnly ? " (read-only)" : "") + (e.IsFocused ? " (focused)" : "")),
            SearchBar s => ("search", Field(s.Text, s.Placeholder)),
            Picker p => ("picker", Field(p.SelectedItem == null ? null : p.ItemDisplayBinding == null ? p.SelectedItem.ToString() : p.Items.ElementAtOrDefault(p.SelectedIndex), p.Title)),
            DatePicker d => ("date", d.Date.ToString(d.Format, CultureInfo.CurrentCulture)),
            TimePicker t => ("time", DateTime.Today.Add(t.Time).ToString(t.Format, CultureInfo.CurrentCulture)),
            Switch s => ("switch", s.IsToggled ? "on" : "off"),
            CheckBox c => ("checkbox", c.IsChecked ? "checked" : "unchecked"),
            Xamarin.Forms.Image i => ("image", (Source(i.Source) ?? "") + Loaded(i)),
            ActivityIndicator { IsRunning: true } => ("busy", "…"),
            RefreshView { IsRefreshing: true } => ("busy", "refreshing"),
            WebView w => ("html", w.Source is HtmlWebViewSource html ? HtmlText(html.Html) : (w.Source as UrlWebViewSource)?.Url ?? ""),
            ListView => ("list", ""),
            CollectionView => ("list", ""),
            _ => null
        };

        /// <summary>The size of the picture the image's native view shows, if it has one.</summary>
        private static string Loaded(Xamarin.Forms.Image image) =>
            (Platform.GetRenderer(image)?.View as Android.Views.ViewGroup)?.ChildCount > 0
            && ((Android.Views.ViewGroup)Platform.GetRenderer(image).View).GetChildAt(0) is Android.Widget.ImageView { Drawable: Android.Graphics.Drawables.BitmapDrawable { Bitmap: { } bitmap } }
                ? $" ({bitmap.Width}x{bitmap.Height})" : "";

        /// <summary>The text a web view shows of its HTML.</summary>
        private static string HtmlText(string html) =>
            System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(html ?? "", "<(style|script)[^>]*>.*?</\\1>", "", System.Text.RegularExpressions.RegexOptions.Singleline), "<[^>]+>", "").Trim();

        private static string Field(string text, string placeholder) => string.IsNullOrEmpty(text) ? $"({placeholder})" : $"\"{text}\"";

        /// <summary>A printed item by its number, or the first whose text is the given one (exactly, then ignoring case, then containing it).</summary>
        private (string Kind, string Text, Element Element, object Target) Find(string reference)
        {
            if (int.TryParse(reference, out var number) && number >= 1 && number <= _items.Count)
                return _items[number - 1];
            static string Clean(string t) => t.Trim('"', '(', ')', ' ');
            return _items.FirstOrDefault(i => Clean(i.Text) == reference) is { Element: not null } exact ? exact
                : _items.FirstOrDefault(i => string.Equals(Clean(i.Text), reference, StringComparison.OrdinalIgnoreCase)) is { Element: not null } same ? same
                : _items.FirstOrDefault(i => i.Text.Contains(reference, StringComparison.OrdinalIgnoreCase)) is { Element: not null } part ? part
                : throw new KeyNotFoundException($"Nothing on the screen is `{reference}`");
        }

        private static IEnumerable<Element> SelfAndAncestors(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                yield return e;
        }

        private static bool Enabled(Element element) => SelfAndAncestors(element).OfType<VisualElement>().All(v => v.IsEnabled);

        /// <summary>
        /// A touch reaches the view under it and goes up to the first one that takes it: a toolbar
        /// item, a button, a switch, an editable field, a list item, a gesture or a touch effect.
        /// </summary>
        private void Tap((string Kind, string Text, Element Element, object Target) item, bool longPress)
        {
            if (item.Target is ToolbarItem toolbarItem)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return;
            }
            if (!Enabled(item.Element))
                throw new InvalidOperationException($"`{item.Text}` is disabled");
            Unfocus(item.Element);
            // A view that is transparent to input, or inside one that cascades it, lets the touch through to the views under it.
            foreach (var element in SelfAndAncestors(item.Element).Where(e => !(e is VisualElement { InputTransparent: true }
                || SelfAndAncestors(e.Parent).OfType<VisualElement>().Any(v => v.InputTransparent && (v as Layout)?.CascadeInputTransparent != false))))
            {
                switch (element)
                {
                    case Button button:
                        ((IButtonController)button).SendPressed();
                        ((IButtonController)button).SendReleased();
                        ((IButtonController)button).SendClicked();
                        return;
                    case ImageButton imageButton:
                        ((IButtonController)imageButton).SendPressed();
                        ((IButtonController)imageButton).SendReleased();
                        ((IButtonController)imageButton).SendClicked();
                        return;
                    case Switch s:
                        // The Forms property is flipped directly; no touch reaches the native
                        // switch as it would on Android.
                        s.IsToggled = !s.IsToggled;
                        return;
                    case CheckBox c:
                        c.IsChecked = !c.IsChecked;
                        return;
                    case InputView { IsReadOnly: false }:
                        Focus((VisualElement)element);
                        return;
                    case Picker or DatePicker or TimePicker:
                        Focus((VisualElement)element);
                        return;
                }
                if (element is VisualElement visual && Platform.GetRenderer(visual)?.View is { } native && Touch(native, longPress))
                    return;
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap)
                {
                    tap.SendTapped(view);
                    return;
                }
                if (element is Cell cell && cell.Parent is ListView listView)
                {
                    listView.NotifyRowTapped(((ITemplatedItemsView<Cell>)listView).TemplatedItems.IndexOf(cell), cell);
                    return;
                }
                if (element.Parent is CollectionView collectionView && collectionView.SelectionMode != SelectionMode.None)
                {
                    if (collectionView.SelectionMode == SelectionMode.Single)
                        collectionView.SelectedItem = element.BindingContext;
                    else if (!collectionView.SelectedItems.Remove(element.BindingContext))
                        collectionView.SelectedItems.Add(element.BindingContext);
                    return;
                }
            }
        }

        /// <summary>
        /// A finger put down in the middle of the native view and lifted at once, or after a long
        /// press; false when nothing on the view takes the touch.
        /// </summary>
        private static bool Touch(Android.Views.View view, bool longPress)
        {
            // The events go straight to the native view, at its centre, without Android's dispatch
            // from the window's root down to the view under the finger. Only a Down and an Up are
            // sent, with no Move between them.
            var (x, y, down) = (view.Width / 2f, view.Height / 2f, Environment.TickCount64);
            if (!view.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(down, down, Android.Views.MotionEventActions.Down, x, y, 0)))
                return false;
            view.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(down, down + (longPress ? LongPressHold : 50), Android.Views.MotionEventActions.Up, x, y, 0));
            return true;
        }

        private static void Focus(VisualElement element) => element.Focus();

        /// <summary>Touching anywhere outside the focused field takes the focus away from it.</summary>
        private static void Unfocus(Element touched)
        {
            var focused = Platform.Focused;
            if (focused != null && !SelfAndAncestors(touched).Contains(focused))
                focused.Unfocus();
        }

        private void Type((string Kind, string Text, Element Element, object Target) item, string text)
        {
            var field = Flatten(item.Element).FirstOrDefault(e => e is InputView) as VisualElement
                ?? throw new InvalidOperationException($"`{item.Text}` takes no typing");
            if (!Enabled(field) || field is InputView { IsReadOnly: true })
                throw new InvalidOperationException($"`{item.Text}` can't be edited");
            // The whole text is set in one assignment that replaces what was there. Android's
            // keyboard edits the field a keystroke at a time, each raising its own change.
            Focus(field);
            ((InputView)field).Text = text;
        }

        private void Enter((string Kind, string Text, Element Element, object Target) item)
        {
            switch (Flatten(item.Element).FirstOrDefault(e => e is Entry or Editor or SearchBar))
            {
                case Entry entry:
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.SendCompleted();
                    break;
                case SearchBar search:
                    search.OnSearchButtonPressed();
                    break;
                default:
                    throw new InvalidOperationException($"`{item.Text}` takes no Enter");
            }
        }

        private static void Pick((string Kind, string Text, Element Element, object Target) item, string choice)
        {
            if (item.Element is not Picker picker)
                throw new InvalidOperationException($"`{item.Text}` is not a picker");
            var index = picker.Items.IndexOf(choice);
            if (index < 0)
                index = picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new KeyNotFoundException($"`{choice}` is not among {string.Join(", ", picker.Items)}");
            // The selection is set without opening the picker's dialog, which on Android appears
            // when the picker is tapped.
            picker.SelectedIndex = index;
        }

        private static void Refresh((string Kind, string Text, Element Element, object Target) item)
        {
            switch (SelfAndAncestors(item.Element).FirstOrDefault(e => e is ListView { IsPullToRefreshEnabled: true } or RefreshView))
            {
                case ListView listView:
                    listView.BeginRefresh();
                    break;
                case RefreshView refreshView:
                    // The flag is set directly, in place of the pull gesture on the swipe-refresh
                    // layout that Android shows for a RefreshView.
                    refreshView.IsRefreshing = true;
                    break;
                default:
                    throw new InvalidOperationException($"`{item.Text}` can't be pulled to refresh");
            }
        }

        /// <summary>Back goes to the open dialog, which it cancels (a permission request is denied, a sign-in page closed), else to the activity.</summary>
        private void Back()
        {
            if (_permissionRequests.Count > 0)
                Answer("Deny");
            else if (_resultRequests.Count > 0)
                SignIn(Result.Canceled, null);
            else if (Camera.IsWaiting)
                Camera.Deliver(null);
            else
                UiThread.Run(() =>
                {
                    if (!FormsAppCompatActivity.CancelDialog())
                        _activity.OnBackPressed();
                });
        }

        /// <summary>Scrolling a list to its end reaches its remaining-items threshold, where it has one.</summary>
        private static void Scroll((string Kind, string Text, Element Element, object Target) item)
        {
            if (SelfAndAncestors(item.Element).OfType<ItemsView>().FirstOrDefault() is not { } list)
                throw new InvalidOperationException($"`{item.Text}` does not scroll");
            // The event is raised directly whenever a threshold is set, without moving the scroll
            // position or counting the items left. Android's adapter raises it only as scrolling
            // brings the last items within the threshold.
            if (list.RemainingItemsThreshold >= 0)
                list.SendRemainingItemsThresholdReached();
        }

        /// <summary>The toolbar's up arrow, through the listener the navigation renderer set on it.</summary>
        private void Up()
        {
            var renderer = Platform.GetRenderer(Xamarin.Forms.Application.Current?.MainPage);
            var toolbar = FindToolbar(renderer?.View);
            if (toolbar?.NavigationOnClickListener == null || (Xamarin.Forms.Application.Current.MainPage as NavigationPage)?.Navigation.NavigationStack.Count < 2)
                throw new InvalidOperationException("There is no up arrow on this screen");
            toolbar.NavigationOnClickListener.OnClick(toolbar);
        }

        private static AndroidX.AppCompat.Widget.Toolbar FindToolbar(Android.Views.View view)
        {
            if (view is AndroidX.AppCompat.Widget.Toolbar toolbar)
                return toolbar;
            if (view is Android.Views.ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    if (FindToolbar(group.GetChildAt(i)) is { } found)
                        return found;
            return null;
        }

        /// <summary>The sign-in page ends: the activity that started it gets its result.</summary>
        private void SignIn(Result resultCode, Android.Content.Intent data)
        {
            if (!_resultRequests.TryTake(out var request))
                throw new InvalidOperationException("No sign-in page is open");
            UiThread.Run(() => Activity.Lifecycle.ActivityResult(request.Activity, request.RequestCode, resultCode, data));
        }

        /// <summary>Answers the open dialog: a permission request, an alert or action sheet by its button, a prompt by its text.</summary>
        private void Answer(string answer)
        {
            if (_permissionRequests.TryTake(out var request))
            {
                var granted = answer.Equals("Allow", StringComparison.OrdinalIgnoreCase);
                if (granted)
                    foreach (var permission in request.Permissions)
                        AndroidSystem.GrantedPermissions.Add(permission);
                UiThread.Run(() => request.Activity.OnRequestPermissionsResult(request.RequestCode, request.Permissions,
                    request.Permissions.Select(_ => granted ? Permission.Granted : Permission.Denied).ToArray()));
                return;
            }
            object dialog;
            lock (FormsAppCompatActivity.Dialogs)
                dialog = FormsAppCompatActivity.Dialogs.LastOrDefault() ?? throw new InvalidOperationException("No dialog is open");
            UiThread.Run(() =>
            {
                switch (dialog)
                {
                    case AlertArguments alert when answer == alert.Accept || answer == alert.Cancel:
                        alert.SetResult(answer == alert.Accept);
                        break;
                    case ActionSheetArguments sheet when sheet.Buttons.Contains(answer) || answer == sheet.Cancel || answer == sheet.Destruction:
                        sheet.SetResult(answer);
                        break;
                    case PromptArguments prompt:
                        prompt.SetResult(answer == prompt.Cancel ? null : answer == prompt.Accept ? prompt.InitialValue : answer);
                        break;
                    default:
                        throw new ArgumentException($"The dialog has no button `{answer}`");
                }
            });
        }
    }
}
