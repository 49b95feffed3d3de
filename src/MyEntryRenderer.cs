/*
 * Customizes the Android text box behind MyEntryField. When an element is attached, it selects all
 * text on focus, applies a drawable background and padding, and right-aligns text for End
 * alignment. Numeric key input is widened to accept '^' and '#'. Property changes go straight to
 * the base renderer.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ScanOrders.MyEntryField), typeof(ScanOrders.MyEntryRenderer))]

namespace ScanOrders
{
    public class MyEntryRenderer : EntryRenderer
	{
        public MyEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {

                SetNativeControl(Control);

                Control.SetSelectAllOnFocus(true);
                Control.Background = Context.GetDrawable(2131165285);
                Control?.SetPadding(10, 2, 10, 1);
                // A null NewElement casts to null, so the check below skips the element-specific
                // setup.
                var entryField = (MyEntryField)e.NewElement;
                if (entryField != null)
                {
                    if (entryField.HorizontalTextAlignment == TextAlignment.End)
                        Control.Gravity = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right;

                    // The exact type comparison matches only a plain DigitsKeyListener, not
                    // subclasses.
                    if (Control.KeyListener.GetType() == typeof(Android.Text.Method.DigitsKeyListener))
                    {
                        // Allows the ten digits plus '^' and '#'.
                        Control.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("1234567890^#");
                    }
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
