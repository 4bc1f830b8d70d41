// Stand-in for Xamarin.Forms.Platform.Android: the activity that loads the Forms application, PageRenderer,
// ViewRenderer and ButtonRenderer, and the LayoutExtensions that put a native view into a Forms layout. Pages are
// shown by the text screen.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            Xamarin.Forms.Application.SetCurrentApplication(application);
            TextScreen.Current.Load(this, application);
        }
    }

    // A renderer the text screen creates for an element whose type has an [ExportRenderer].
    interface IElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class PageRenderer : global::Android.Views.View, IElementRenderer
    {
        public PageRenderer(Context context) : base(context)
        {
        }

        public Page Element { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
        }

        void IElementRenderer.SetElement(VisualElement element)
        {
            var old = Element;
            Element = (Page)element;
            OnElementChanged(new ElementChangedEventArgs<Page>(old, Element));
        }
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IElementRenderer where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        void IElementRenderer.SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }
    }

    // No native button is made: the text screen's tap clicks the Forms button, as a native click does.
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Views.View>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }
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

    // A native view inside a Forms layout.
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(global::Android.Views.View nativeView)
        {
            NativeView = nativeView;
        }

        public global::Android.Views.View NativeView { get; }
    }

    public static class LayoutExtensions
    {
        public static void Add(this IList<View> children, global::Android.Views.View view)
        {
            children.Add(new NativeViewWrapper(view));
        }
    }
}
