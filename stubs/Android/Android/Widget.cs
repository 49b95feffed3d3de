// Stand-in for Android.Widget.EditText and the key listeners that filter what is typed into it.
using System;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Views;

namespace Android.Widget
{
    public class EditText : View
    {
        string _text = "";

        /// <summary>
        /// The context is not used in this stub; Android views take their resources and theme from
        /// it.
        /// </summary>
        public EditText(Android.Content.Context context)
        {
        }

        public Drawable Background { get; set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Left | GravityFlags.CenterVertical;
        public IKeyListener KeyListener { get; set; } = new TextKeyListener();
        public bool SelectAllOnFocus { get; private set; }
        public int[] Padding { get; private set; } = new int[4];

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
            SelectAllOnFocus = selectAllOnFocus;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            Padding = new[] { left, top, right, bottom };
        }

        /// <summary>Keys pressed by the person: each one that the key listener accepts is added.</summary>
        public void Type(string keys)
        {
            Text += new string(keys.Where(KeyListener.Accepts).ToArray());
        }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
        bool Accepts(char key);
    }

    public class TextKeyListener : IKeyListener
    {
        public bool Accepts(char key)
        {
            return !char.IsControl(key);
        }
    }

    public class DigitsKeyListener : IKeyListener
    {
        readonly string _accepted;

        DigitsKeyListener(string accepted)
        {
            _accepted = accepted;
        }

        public static DigitsKeyListener GetInstance(string accepted)
        {
            return new DigitsKeyListener(accepted);
        }

        public bool Accepts(char key)
        {
            return _accepted.IndexOf(key) >= 0;
        }
    }
}
