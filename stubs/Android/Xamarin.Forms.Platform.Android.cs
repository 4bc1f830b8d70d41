// Stand-in for Xamarin.Forms.Platform.Android: the activity that loads the Forms application, PageRenderer and
// the LayoutExtensions that put a native view into a Forms layout. Pages are shown by the text screen.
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
