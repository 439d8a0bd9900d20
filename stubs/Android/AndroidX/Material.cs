// Stand-in for Google Material Components (Xamarin.Google.Android.Material): TextInputLayout, the
// labelled frame around a text field. Not the real library.
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        string hint;
        public TextInputLayout(Context context) : base(context) { }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context) { }

        /// <summary>The text field inside the layout (its first EditText).</summary>
        public EditText EditText => First(this);

        static EditText First(ViewGroup g)
        {
            foreach (var c in g.Children)
            {
                if (c is EditText e) return e;
                if (c is ViewGroup inner && First(inner) is EditText f) return f;
            }
            return null;
        }

        protected internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            hint = AppResources.Text((string)e.Attribute(AppResources.A + "hint"));
        }
    }
}
