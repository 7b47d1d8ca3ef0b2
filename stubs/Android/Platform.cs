// Stand-in for Xamarin.Forms' Android platform: FormsApplicationActivity (LoadApplication, lifecycle, back, app
// links), the platform that shows the app's pages (modal stack, appearing, platform-enabled pages, renderers) and the
// renderer base classes whose native controls keep their colours and padding; the main page is laid out to the
// screen's size. Not the real platform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using QuaviVik.Stubs;
using QuaviVik.Stubs.Android;
using Xamarin.Forms.Internals;
using AContext = global::Android.Content.Context;
using AIntent = global::Android.Content.Intent;
using AView = global::Android.Views.View;
using EditText = global::Android.Widget.EditText;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application _application;
        Platform _platform;
        bool _started;

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            _application = application;
            _platform = new Platform(this, application);
            CheckForAppLink(Intent);
        }

        public override void OnBackPressed()
        {
            if (_platform?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started)
                _application?.SendResume();
            else
                _application?.SendStart();
            _started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        protected override void OnNewIntent(AIntent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        void CheckForAppLink(AIntent intent)
        {
            if (intent?.Action == AIntent.ActionView && intent.Data != null)
                _application?.SendOnAppLinkRequestReceived(new Uri(intent.DataString));
        }
    }

    /// <summary>
    /// Holds the modal stack (as the Application's navigation), and after each run of the UI queue: marks the pages
    /// of every stack platform-enabled (so their alerts and action sheets are sent), sends Appearing/Disappearing as
    /// the page on top changes, and creates the registered renderer of each newly shown element.
    /// </summary>
    public class Platform : INavigation
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> s_renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        readonly AContext _context;
        readonly Application _application;
        readonly List<Page> _modals = new List<Page>();
        List<Page> _shown = new List<Page>();

        internal Platform(AContext context, Application application)
        {
            _context = context;
            _application = application;
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    SetPage();
            };
            SetPage();
            AndroidDevice.UiThread.Drained += Sync;
        }

        /// <summary>
        /// A null element gives null here, while Xamarin.Forms' GetRenderer reads the renderer from
        /// a bindable property on the element and so fails on null.
        /// </summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => element != null && s_renderers.TryGetValue(element, out var r) ? r : null;

        /// <summary>The rows a ListView shows: group headers (when grouped) and item cells, with the index the platform taps them by.</summary>
        public static IEnumerable<(Cell Cell, int Index, bool Header)> Rows(ListView listView)
        {
            var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (!listView.IsGroupingEnabled)
            {
                for (var i = 0; i < items.Count; i++)
                    yield return (items[i], i, false);
                yield break;
            }
            var index = 0;
            for (var g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                yield return (group.HeaderContent, index++, true);
                for (var i = 0; i < group.Count; i++)
                    yield return (group[i], index++, false);
            }
        }

        /// <summary>The main page fills the screen: 411 by 731 device-independent units, as a common phone.</summary>
        void SetPage()
        {
            _modals.Clear();
            _application.NavigationProxy.Inner = this;
            _application.MainPage?.Layout(new Rectangle(0, 0, 411, 731));
        }

        internal bool SendBackButtonPressed()
        {
            var root = _modals.LastOrDefault() ?? _application.MainPage;
            return root?.SendBackButtonPressed() == true;
        }

        void Sync()
        {
            if (Application.Current != _application || _application.MainPage == null)
                return;
            var roots = new[] { _application.MainPage }.Concat(_modals).ToList();
            foreach (var page in roots.SelectMany(Pages).Where(p => !p.IsPlatformEnabled).ToList())
                page.IsPlatformEnabled = true;
            var shown = new List<Page>();
            for (var p = roots.Last(); p != null; p = (p as IPageContainer<Page>)?.CurrentPage)
                shown.Add(p);
            var gone = _shown.Except(shown).Reverse().ToList();
            var come = shown.Except(_shown).ToList();
            _shown = shown;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in come)
                page.SendAppearing();
            CreateRenderers(shown[0]);
        }

        static IEnumerable<Page> Pages(Page page) => new[] { page }.Concat(page.LogicalChildren.OfType<Page>().ToList().SelectMany(Pages));

        void CreateRenderers(Element element)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                if (GetRenderer(visual) == null)
                {
                    var type = Registrar.Registered.GetHandlerTypeForObject(visual);
                    if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    {
                        var renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(AContext) }) != null
                            ? Activator.CreateInstance(type, _context)
                            : Activator.CreateInstance(type));
                        s_renderers.Add(visual, renderer);
                        renderer.SetElement(visual);
                    }
                }
            }
            IEnumerable<Element> children = element is IPageContainer<Page> container ? new Element[] { container.CurrentPage }
                : element is ListView list ? Rows(list).Select(r => (r.Cell as ViewCell)?.View)
                : element.LogicalChildren;
            foreach (var child in children.Where(c => c != null).ToList())
                CreateRenderers(child);
        }

        IReadOnlyList<Page> INavigation.ModalStack => _modals.ToList();
        IReadOnlyList<Page> INavigation.NavigationStack => new List<Page>();

        Task INavigation.PushModalAsync(Page modal) => ((INavigation)this).PushModalAsync(modal, true);

        /// <summary>
        /// The modal is only added to the list, the animated flag is ignored and the task completes
        /// at once, whereas Xamarin.Forms' platform first presents the modal's renderer before its
        /// task completes.
        /// </summary>
        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            _modals.Add(modal);
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            if (_modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modals[_modals.Count - 1];
            _modals.RemoveAt(_modals.Count - 1);
            return Task.FromResult(page);
        }

        static Exception Global(string what) => new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");

        void INavigation.InsertPageBefore(Page page, Page before) => throw Global("InsertPageBefore");
        Task<Page> INavigation.PopAsync() => throw Global("PopAsync");
        Task<Page> INavigation.PopAsync(bool animated) => throw Global("PopAsync");
        Task INavigation.PopToRootAsync() => throw Global("PopToRootAsync");
        Task INavigation.PopToRootAsync(bool animated) => throw Global("PopToRootAsync");
        Task INavigation.PushAsync(Page root) => throw Global("PushAsync");
        Task INavigation.PushAsync(Page root, bool animated) => throw Global("PushAsync");
        void INavigation.RemovePage(Page page) => throw Global("RemovePage");
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        /// <summary>The native view the user sees (a view renderer's Control).</summary>
        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self.IsDefault)
                return global::Android.Graphics.Color.Argb(0, 0, 0, 0);
            return global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
        }
    }

    public abstract class VisualElementRenderer<TElement> : AView, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context)
        {
        }

        protected VisualElementRenderer() : base(Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public virtual AView View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        protected ViewRenderer()
        {
        }

        public TNativeView Control { get; private set; }

        public override AView View => Control;

        protected virtual TNativeView CreateNativeControl() => null;

        /// <summary>
        /// Only stores the control, whereas Xamarin.Forms' SetNativeControl also adds it as a child
        /// of the renderer's view.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;

        /// <summary>Creates the native control the first time an element arrives, then raises ElementChanged.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // Xamarin.Forms' ViewRenderer base leaves creating the control to each subclass, such
            // as its EntryRenderer, while here the base does it for every view renderer whose
            // CreateNativeControl gives a control.
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                    SetNativeControl(control);
            }
            base.OnElementChanged(e);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        public EntryRenderer()
        {
        }

        /// <summary>
        /// A plain EditText, where Xamarin.Forms' EntryRenderer makes its own EditText subclass.
        /// </summary>
        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, EditText>
    {
        public EditorRenderer(AContext context) : base(context)
        {
        }

        public EditorRenderer()
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(AContext context) : base(context)
        {
        }

        public PickerRenderer()
        {
        }

        /// <summary>
        /// A plain EditText that opens no chooser when touched, while Xamarin.Forms' PickerRenderer
        /// shows a dialog of the items on a click.
        /// </summary>
        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    /// <summary>
    /// An empty renderer that shows none of the navigation page's stack and handles no push or pop,
    /// unlike Xamarin.Forms' NavigationRenderer.
    /// </summary>
    public class NavigationRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationRenderer(AContext context) : base(context)
        {
        }

        public NavigationRenderer()
        {
        }
    }
}
