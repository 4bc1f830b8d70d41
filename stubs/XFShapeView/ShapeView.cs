// Stand-in for the VG.XFShapeView package: a content view drawn as a shape. It only holds the
// shape's settings; no renderer draws it here.
using Xamarin.Forms;

namespace XFShapeView
{
    public enum ShapeType
    {
        Box
    }

    public class ShapeView : ContentView
    {
        public ShapeType ShapeType { get; set; }

        public Color Color { get; set; }

        public Color BorderColor { get; set; }

        public float BorderWidth { get; set; }
    }
}
