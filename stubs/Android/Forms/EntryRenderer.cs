// Stand-in for Xamarin.Forms.Platform.Android.EntryRenderer: joins an Entry to its native EditText.
// The handheld stand-in calls SetElement; what is typed into the EditText reaches Entry.Text.
using System;
using System.ComponentModel;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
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

    public class EntryRenderer
    {
        public EntryRenderer(global::Android.Content.Context context)
        {
            Context = context;
        }

        protected global::Android.Content.Context Context { get; }

        public EditText Control { get; private set; }

        public Entry Element { get; private set; }

        public void SetElement(Entry element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= ElementPropertyChanged;
            Element = element;
            if (Control == null)
            {
                var control = new EditText(Context);
                if (element.Keyboard == Keyboard.Numeric)
                    control.KeyListener = global::Android.Text.Method.DigitsKeyListener.GetInstance("0123456789");
                control.TextChanged += (s, e) =>
                    ((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, Control.Text);
                SetNativeControl(control);
            }
            Control.Text = element.Text;
            element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<Entry>(old, element));
        }

        protected void SetNativeControl(EditText control)
        {
            Control = control;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Entry.TextProperty.PropertyName && Control.Text != (Element.Text ?? ""))
                Control.Text = Element.Text;
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
        }
    }
}
