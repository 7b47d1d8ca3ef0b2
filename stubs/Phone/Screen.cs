// Stand-in for the phone's screen: the page on top written as text, each visible element a line, each thing that
// takes a tap or text numbered for the commands (a list row's context actions and a web page's links too). Not a device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FormsPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace QuaviVik.Phone
{
    public sealed partial class Phone
    {
        readonly StringBuilder _screen = new StringBuilder();

        string Render()
        {
            _targets.Clear();
            _screen.Clear();
            lock (_crashes)
                foreach (var e in _crashes.Skip(_crashesShown).Select(c => c.GetBaseException()))
                    Line(0, "!! the app crashed: " + e.GetType().Name + ": " + e.Message);
            _crashesShown = _crashes.Count;
            lock (_opened)
                foreach (var uri in _opened.Skip(_openedShown))
                    Line(0, "-> opened " + uri);
            _openedShown = _opened.Count;
            RenderSaid();
            var main = Xamarin.Forms.Application.Current?.MainPage;
            if (Activity == null)
                Line(0, "(no activity is running)");
            else if (Activity.IsFinishing)
                Line(0, "(the activity has finished: nothing on screen; resume starts it again)");
            else if (_asleep)
                Line(0, "(the app is in the background; resume brings it back)");
            else if (main != null)
                ShowPage(main.Navigation.ModalStack.LastOrDefault() ?? main);
            if (DialogShown is AlertArguments alert)
            {
                Line(0, "+-- alert: " + alert.Title + " --");
                Line(0, "| " + alert.Message);
                Line(0, "| answer: " + string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
            }
            else if (DialogShown is ActionSheetArguments sheet)
            {
                Line(0, "+-- action sheet: " + sheet.Title + " --");
                Line(0, "| answer: " + string.Join(" / ", Buttons(sheet)));
            }
            if (_question != null)
                Line(0, "+-- the phone asks: " + _question + " --\n| answer TEXT, or answer alone to cancel");
            return _screen.ToString().TrimEnd('\n');
        }

        void Line(int indent, string text) => _screen.Append(' ', indent * 2).Append(text).Append('\n');

        string Number(object target)
        {
            _targets.Add(target);
            return "[" + _targets.Count + "] ";
        }

        void ShowPage(Page page)
        {
            var back = false;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                back |= page is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasNavigationBar(container.CurrentPage);
                page = container.CurrentPage;
            }
            Line(0, "== " + (back ? "< " : "") + (string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ") + "(" + page.GetType().Name + ") ==" + (page.IsBusy ? " busy" : ""));
            if (page is ContentPage content && content.Content != null)
                Walk(content.Content, 0);
        }

        void Walk(Element element, int indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var line = Describe(element);
            if (line != null)
                Line(indent++, line);
            if (element is ListView list)
                Rows(list, indent);
            else if (element is WebView web && web.Source is HtmlWebViewSource html)
                Html(web, html.Html, indent);
            else
                foreach (var child in element.LogicalChildren.ToList())
                    Walk(child, indent);
        }

        /// <summary>The element's line (null for a plain layout); one that takes taps is numbered, its children go under it.</summary>
        string Describe(Element element)
        {
            var off = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            var style = Style(element as VisualElement) + off;
            var taps = element is View view && Taps(view).Any();
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    return string.IsNullOrEmpty(text) && !taps ? null : (taps ? Number(label) : "") + text + off;
                case Button button:
                    return Number(button) + "button " + Quote(button.Text) + style;
                case Entry entry:
                    return Number(entry) + "entry " + Quote(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + Hint(entry.Placeholder) + style + Focused(entry);
                case Editor editor:
                    return Number(editor) + "editor " + Quote(editor.Text) + Hint(editor.Placeholder) + style + Focused(editor);
                case Picker picker:
                    var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-";
                    return Number(picker) + "picker " + Quote(picker.Title) + ": " + chosen + " {" + string.Join(" | ", picker.Items) + "}" + style;
                case DatePicker date:
                    // Writes the date as yyyy-MM-dd whatever the picker's Format is, unlike
                    // Xamarin.Forms, whose DatePicker shows its date in that Format (the short
                    // date pattern by default).
                    return Number(date) + "date " + date.Date.ToString("yyyy-MM-dd") + style;
                case TimePicker time:
                    // Writes the time as hours and minutes from the TimeSpan (so 13:05 stays
                    // 13:05), ignoring the picker's Format, unlike Xamarin.Forms, whose TimePicker
                    // shows its time in that Format (the short time pattern by default).
                    return Number(time) + "time " + time.Time.ToString(@"hh\:mm") + style;
                case WebView web:
                    return "web " + (web.Source is UrlWebViewSource url ? url.Url : "(html)");
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
            }
            if (element.GetType().GetProperty("Source")?.GetValue(element) is ImageSource image)
                return (taps ? Number(element) : "") + "image " + Name(image) + off;
            return taps ? Number(element) + "tap:" + off : null;
        }

        void Rows(ListView list, int indent)
        {
            var rows = FormsPlatform.Rows(list).ToList();
            if (rows.Count == 0)
                Line(indent, "(empty list)");
            foreach (var (cell, index, header) in rows)
            {
                var text = cell is TextCell t ? t.Text + (string.IsNullOrEmpty(t.Detail) ? "" : " / " + t.Detail) : "";
                if (cell is ImageCell i)
                    text += " image " + Name(i.ImageSource);
                if (header)
                    Line(indent, "-- " + text + " --");
                else
                    Line(indent, Number(new Row { List = list, Cell = cell, Index = index }) + "row" + (text.Length > 0 ? ": " + text : ""));
                if (cell is ViewCell viewCell && viewCell.View != null)
                    Walk(viewCell.View, indent + 1);
                if (cell.HasContextActions)
                    foreach (var action in cell.ContextActions)
                        Line(indent + 1, Number(action) + "action " + Quote(action.Text));
            }
        }

        /// <summary>An HTML page's text, images and links; a link is numbered, and tapping it follows it as the web view would.</summary>
        void Html(WebView web, string html, int indent)
        {
            var page = new HtmlAgilityPack.HtmlDocument();
            page.LoadHtml(html ?? "");
            foreach (var node in page.DocumentNode.Descendants().Where(n => !n.Ancestors().Any(a => a.Name == "a" || a.Name == "head")))
            {
                var text = HtmlAgilityPack.HtmlEntity.DeEntitize(node.InnerText).Trim();
                if (node.Name == "img")
                    Line(indent, "image " + node.GetAttributeValue("src", ""));
                else if (node.Name == "a")
                    Line(indent, Number(new WebLink { View = web, Url = node.GetAttributeValue("href", "") }) + "link " + Quote(text));
                else if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Text && text.Length > 0)
                    Line(indent, text);
            }
        }

        static string Focused(VisualElement element) => element.IsFocused ? " (focused)" : "";

        static string Quote(string text) => "\"" + text + "\"";

        static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " (" + placeholder + ")";

        /// <summary>What a renderer set on the native control: background, padding, text and hint colours.</summary>
        static string Style(VisualElement element)
        {
            var view = FormsPlatform.GetRenderer(element)?.View;
            if (view == null)
                return "";
            var parts = new List<string>();
            if (view.Background != null)
                parts.Add("bg " + view.Background);
            if (view.Padding != default)
                parts.Add($"pad {view.Padding.Left},{view.Padding.Top},{view.Padding.Right},{view.Padding.Bottom}");
            if (view is Android.Widget.TextView text)
            {
                if (text.TextColor != null)
                    parts.Add("text " + text.TextColor);
                if (text.HintTextColor != null)
                    parts.Add("hint " + text.HintTextColor);
            }
            return parts.Count == 0 ? "" : " {" + string.Join(", ", parts) + "}";
        }

        /// <summary>A file or URL; for a resource or stream, the string its loader captured (the resource name).</summary>
        static string Name(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case StreamImageSource stream: return Captured(stream.Stream?.Target, 0) ?? "(stream)";
                case FFImageLoading.Svg.Forms.SvgImageSource svg: return Name(svg.ImageSource);
                default: return source.GetType().Name;
            }
        }

        static string Captured(object closure, int depth)
        {
            if (closure == null || depth > 3)
                return null;
            foreach (var field in closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(closure);
                if (value is string text)
                    return text;
                if (value is Delegate inner && Captured(inner.Target, depth + 1) is string found)
                    return found;
            }
            return null;
        }
    }
}
