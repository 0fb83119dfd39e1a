// Stand-in for the phone's display and touch screen (the Forms renderer's part): renders the page on top as
// lines of text and runs the user's commands on its elements. Everything here runs on the UI thread.
// It also stands in for the PDF viewer (the CustomWebView renderer): it shows the file at the view's Uri and its size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Plugin.Connectivity;
using RalriZa.Core.Helpers;
using Xamarin.Forms;

namespace RalriZa.Stubs.Phone
{
    internal sealed class TextScreen
    {
        private static readonly ConditionalWeakTable<WebView, string> Loaded = new ConditionalWeakTable<WebView, string>();
        private readonly Dictionary<Element, string> _names = new Dictionary<Element, string>();
        private readonly List<Shown> _shown = new List<Shown>();
        private string _lastText;
        private int _number;

        /// <summary>One element on the screen: its line (null: not printed), its text and x:Name for matching.</summary>
        private sealed class Shown
        {
            public Element Element;
            public string Line, Text, Name;
            public bool Tappable;
            public Element List; // for list items: the ListView or CollectionView, the item and its place
            public object Item;
            public int Number, Group, Index; // Number: the list item it is or is in
        }

        public static string Render(Page page) => new TextScreen().Draw(page);

        private string Draw(Page page)
        {
            var lines = new List<string>();
            if (page != null)
            {
                lines.Add($"== {page.GetType().Name}" + (string.IsNullOrEmpty(page.Title) ? "" : $": {page.Title}") + (CrossConnectivity.Current.IsConnected ? "" : "  (offline)"));
                foreach (var item in page.ToolbarItems)
                {
                    Add(_shown, item, $"[toolbar {item.Text}]", item.Text, true);
                }
                Walk(page, _shown);
                lines.AddRange(_shown.Where(s => s.Line != null).Select(s => s.Line));
            }
            if (Devices.Loading != null)
            {
                lines.Add($"-- loading {Devices.Loading}".TrimEnd());
            }
            var dialogs = Devices.Dialogs;
            if (dialogs.Length > 0)
            {
                lines.Add(dialogs.Last() + (dialogs.Length > 1 ? $"   ({dialogs.Length - 1} more open)" : ""));
            }
            return string.Join("\n", lines);
        }

        private void Walk(Element e, List<Shown> into)
        {
            if (e == null || e is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            CollectNames(e);
            var name = Name(e);
            switch (e)
            {
                case Label l:
                    var text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    // Only the Label's own tap recognizers count. The GestureRecognizers of its
                    // FormattedText spans are never listed or fired here, though Xamarin.Forms
                    // fires a span's taps when the user touches that span.
                    var taps = Taps(l).Any();
                    if (!string.IsNullOrEmpty(text) || taps)
                    {
                        _lastText = text;
                        Add(into, l, Or(text, name) + (taps ? "  (tap)" : ""), text, taps);
                    }
                    return;
                case Button b:
                    Add(into, b, $"[{Or(b.Text, name, "button")}]" + (b.IsEnabled ? "" : " [disabled]"), b.Text, true);
                    return;
                case ImageButton ib:
                    Add(into, ib, $"[{Or(name, SourceName(ib.Source), "image button")}]" + (ib.IsEnabled ? "" : " [disabled]"), null, true);
                    return;
                case Entry en:
                    Add(into, en, $"[entry {Or(name, en.Placeholder)}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}]", en.Placeholder, false);
                    return;
                case Editor ed:
                    Add(into, ed, $"[editor {Or(name, ed.Placeholder)}: {ed.Text}]", ed.Placeholder, false);
                    return;
                case Switch sw:
                    Add(into, sw, $"[{(sw.IsToggled ? "on" : "off")}] {Or(name, _lastText)}" + (sw.IsEnabled ? "" : " [disabled]"), _lastText, true);
                    return;
                case Picker p:
                    var selected = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "";
                    Add(into, p, $"[picker {Or(name, p.Title)}: {selected}] ({string.Join(" | ", p.Items)})", p.Title, false);
                    return;
                case Image i:
                    if (i.Source != null)
                    {
                        Add(into, i, $"[image {SourceName(i.Source)}]", null, Taps(i).Any());
                    }
                    return;
                case CustomWebView pdf:
                    Add(into, pdf, Pdf(pdf.Uri), null, false);
                    return;
                case WebView w:
                    Add(into, w, $"[web {Url(w)}]", null, false);
                    return;
                case ActivityIndicator a:
                    if (a.IsRunning)
                    {
                        Add(into, a, "[busy]", null, false);
                    }
                    return;
                case ListView lv:
                    Walk(lv.Header as View, into);
                    ITemplatedItemsList<Cell> cells = lv.TemplatedItems;
                    for (var g = 0; g < (lv.IsGroupingEnabled ? cells.Count : 1); g++)
                    {
                        var group = lv.IsGroupingEnabled ? cells.GetGroup(g) : cells;
                        if (lv.IsGroupingEnabled)
                        {
                            Add(into, lv, "  -- " + CellText(group.HeaderContent, group.ItemsSource, new List<Shown>()), null, false);
                        }
                        for (var i = 0; i < group.Count; i++)
                        {
                            AddItem(into, lv, group[i], group[i].BindingContext, g, i);
                        }
                    }
                    Walk(lv.Footer as View, into);
                    return;
                case ItemsView iv:
                    var index = 0;
                    foreach (var item in iv.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        var template = iv.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, iv) : iv.ItemTemplate;
                        var view = template?.CreateContent() as View;
                        if (view != null)
                        {
                            view.BindingContext = item;
                        }
                        AddItem(into, iv, view, item, 0, index++);
                    }
                    return;
            }
            var start = into.Count;
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
            {
                Walk(child, into);
            }
            if (e is View container && Taps(container).Any())
            {
                var inner = string.Join(" ", into.Skip(start).Select(s => s.Text).Where(t => !string.IsNullOrEmpty(t)));
                into.Add(new Shown { Element = e, Text = inner, Name = name, Tappable = true });
            }
        }

        private void AddItem(List<Shown> into, Element list, Element content, object item, int group, int index)
        {
            var inner = new List<Shown>();
            var text = CellText(content, item, inner);
            _number++;
            // A carousel shows one item at a time: the others are listed (select one to swipe to it) but hold no targets.
            var carousel = list as CarouselView;
            var shown = carousel == null || carousel.Position == index;
            into.Add(new Shown { Element = content ?? list, Line = $"  {_number}. {text}" + (carousel != null && shown ? "  (shown)" : ""), Text = text, Tappable = true, List = list, Item = item, Number = _number, Group = group, Index = index });
            inner.ForEach(s => { s.Line = null; s.Number = _number; });
            into.AddRange(shown ? inner : new List<Shown>());
        }

        private string CellText(Element content, object item, List<Shown> inner)
        {
            var parts = new List<string>();
            switch (content)
            {
                case TextCell tc: parts.Add(tc.Text); parts.Add(tc.Detail); break;
                case SwitchCell sc: parts.Add(sc.Text); parts.Add(sc.On ? "[on]" : "[off]"); break;
                case EntryCell ec: parts.Add(ec.Label); parts.Add($"[entry: {ec.Text}]"); break;
                case ViewCell vc: Walk(vc.View, inner); break;
                case View v: Walk(v, inner); break;
            }
            parts.AddRange(inner.Where(s => s.Line != null).Select(s => s.Line.Trim()));
            var text = string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p)));
            return text.Length > 0 ? text : item?.ToString();
        }

        private void Add(List<Shown> into, Element e, string line, string text, bool tappable) =>
            into.Add(new Shown { Element = e, Line = Flat(line), Text = Flat(text), Name = Name(e), Tappable = tappable });

        private static string Flat(string text) => text == null ? null : Regex.Replace(text, @"\s*\n\s*", " ");

        // The x:Name of an element: the field of the page or custom view that holds it, else StyleId or AutomationId.
        private void CollectNames(Element e)
        {
            for (var t = e.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
            {
                foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(e) is Element named && !_names.ContainsKey(named))
                    {
                        _names[named] = field.Name;
                    }
                }
            }
        }

        private string Name(Element e) => _names.TryGetValue(e, out var name) ? name : Or(e.StyleId, e.AutomationId);

        private static IEnumerable<TapGestureRecognizer> Taps(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>();

        private static string Or(params string[] texts) => texts.FirstOrDefault(t => !string.IsNullOrEmpty(t));

        private static string SourceName(ImageSource source) => source switch
        {
            FileImageSource f => Path.GetFileName(f.File),
            UriImageSource u => u.Uri?.ToString(),
            null => null,
            _ => "(picture)",
        };

        // "[pdf <file> <bytes> bytes]" for a file of the app's file store, "(missing)" when it is not there.
        private static string Pdf(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return "[pdf]";
            }
            var path = Mvx.Resolve<IMvxFileStore>().NativePath(uri);
            return File.Exists(path) ? $"[pdf {Path.GetFileName(uri)} {new FileInfo(path).Length} bytes]" : $"[pdf {uri} (missing)]";
        }

        private static string Url(WebView w) => w.Source switch
        {
            UrlWebViewSource u => u.Url,
            HtmlWebViewSource _ => "(html)",
            _ => "",
        };

        // ---- the commands that act on the page (dialogs and devices are answered in Phone) ----

        public static string Run(Page page, string verb, string args)
        {
            var screen = new TextScreen();
            screen.Draw(page);
            var all = screen._shown;
            if (args.Length == 0 && new[] { "tap", "type", "toggle", "pick", "select", "navigate" }.Contains(verb))
            {
                return $"[?] {verb} what?";
            }
            switch (verb)
            {
                case "tap":
                    // "tap <n> <text>": the element inside list item n, e.g. its button.
                    var inItem = Regex.Match(args, @"^(\d{1,6})\s+(.+)$");
                    var hit = inItem.Success ? Find(all.Where(s => s.Tappable && s.List == null && s.Number == int.Parse(inItem.Groups[1].Value)), inItem.Groups[2].Value) : null;
                    hit = hit ?? Find(all.Where(s => s.Tappable), args);
                    return hit != null ? Tap(hit)
                        : Find(all, args) != null ? $"[?] \"{args}\" cannot be tapped" : $"[?] nothing called \"{args}\" on this page";
                case "type":
                    var (input, text) = Split(all.Where(s => s.Element is InputView), args);
                    if (input == null)
                    {
                        return $"[?] no entry called \"{args}\" on this page";
                    }
                    if (!((InputView)input.Element).IsEnabled)
                    {
                        return $"[?] \"{Or(input.Name, input.Text)}\" is disabled";
                    }
                    ((InputView)input.Element).Text = text;
                    return null;
                case "toggle":
                    var sw = Find(all.Where(s => s.Element is Switch), args);
                    return sw == null ? $"[?] no switch called \"{args}\" on this page" : Tap(sw);
                case "pick":
                    var (found, wanted) = Split(all.Where(s => s.Element is Picker), args);
                    if (found == null)
                    {
                        return $"[?] no picker called \"{args}\" on this page";
                    }
                    var picker = (Picker)found.Element;
                    var choice = Find(picker.Items, wanted, i => i);
                    if (choice == null)
                    {
                        return $"[?] no \"{wanted}\" in {Or(found.Name, found.Text, "the picker")}: {string.Join(" | ", picker.Items)}";
                    }
                    picker.SelectedIndex = picker.Items.IndexOf(choice);
                    return null;
                case "select":
                    var items = all.Where(s => s.List != null && s.Line != null).ToList();
                    var row = int.TryParse(args, out var number) ? items.FirstOrDefault(s => s.Number == number) : Find(items, args);
                    return row == null ? $"[?] no list item \"{args}\" on this page" : Tap(row);
                case "navigate":
                    var web = all.Select(s => s.Element).OfType<WebView>().FirstOrDefault();
                    if (web == null)
                    {
                        return "[?] no web view on this page";
                    }
                    Load(web, args);
                    return null;
                default:
                    return $"[?] unknown command \"{verb}\": show, tap, type, toggle, pick, select, back, scan, photo, offline, online, navigate, answer, quit";
            }
        }

        private static string Tap(Shown s)
        {
            if (s.Element is VisualElement v && !v.IsEnabled)
            {
                return $"[?] \"{Or(s.Text, s.Name)}\" is disabled";
            }
            switch (s.List)
            {
                case ListView lv when lv.IsGroupingEnabled:
                    lv.NotifyRowTapped(s.Group, s.Index, s.Element as Cell);
                    return null;
                case ListView lv:
                    lv.NotifyRowTapped(s.Index, s.Element as Cell);
                    return null;
                case SelectableItemsView sv:
                    sv.SelectedItem = s.Item;
                    return null;
                case CarouselView cv:
                    cv.Position = s.Index; // a swipe to the item
                    return null;
            }
            switch (s.Element)
            {
                case Button b: b.SendClicked(); break;
                case ImageButton ib: ib.SendClicked(); break;
                case ToolbarItem t: ((IMenuItemController)t).Activate(); break;
                case Switch sw: sw.IsToggled = !sw.IsToggled; break;
                case View view:
                    foreach (var tap in Taps(view).ToList())
                    {
                        // Every TapGestureRecognizer is fired once, whatever its
                        // NumberOfTapsRequired. On a device a single touch fires only the
                        // recognizers that need one tap, so a double-tap handler runs here where
                        // it would not run there.
                        tap.SendTapped(view);
                    }
                    break;
            }
            return null;
        }

        private static Shown Find(IEnumerable<Shown> shown, string wanted) => Find(shown, wanted, s => s.Text, s => s.Name);

        /// <summary>The first whose key equals the wanted text (ignoring case), else the first whose key contains it.</summary>
        public static T Find<T>(IEnumerable<T> items, string wanted, params Func<T, string>[] keys) where T : class
        {
            var list = items.ToList();
            return list.FirstOrDefault(i => keys.Any(k => Matches(k(i), wanted, true)))
                ?? list.FirstOrDefault(i => keys.Any(k => Matches(k(i), wanted, false)));
        }

        private static bool Matches(string key, string wanted, bool exact)
        {
            key = key?.Trim();
            wanted = wanted.Trim().Trim('"');
            return !string.IsNullOrEmpty(key) && wanted.Length > 0 && (exact
                ? string.Equals(key, wanted, StringComparison.OrdinalIgnoreCase)
                : key.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        // "<name> <text>": the longest leading words that name a target, exactly first, then by contains.
        private static (Shown, string) Split(IEnumerable<Shown> targets, string args)
        {
            var words = Regex.Matches(args, "\"[^\"]*\"|\\S+");
            foreach (var exact in new[] { true, false })
            {
                for (var k = words.Count; k >= 1; k--)
                {
                    var head = args.Substring(0, words[k - 1].Index + words[k - 1].Length);
                    var hit = targets.FirstOrDefault(s => Matches(s.Text, head, exact) || Matches(s.Name, head, exact));
                    if (hit != null)
                    {
                        return (hit, k < words.Count ? args.Substring(words[k].Index).Trim('"') : "");
                    }
                }
            }
            return (null, null);
        }

        // ---- the web engine: loads a web view's address as Android's web view client reports it ----

        /// <summary>Loads new addresses of the page's web views: Navigating, then (unless cancelled) Navigated.</summary>
        public static void LoadWebViews(Page page)
        {
            var screen = new TextScreen();
            screen.Draw(page);
            foreach (var web in screen._shown.Select(s => s.Element).OfType<WebView>())
            {
                var url = Url(web);
                if (!string.IsNullOrEmpty(url) && url != "(html)" && (!Loaded.TryGetValue(web, out var loaded) || loaded != url))
                {
                    Load(web, url);
                }
            }
        }

        private static void Load(WebView web, string url)
        {
            Loaded.AddOrUpdate(web, url);
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            web.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }
            if (Url(web) != url)
            {
                ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, source);
            }
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }
    }
}
