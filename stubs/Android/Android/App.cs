// Stand-in for the Android API members that the app calls (Mono.Android): activities, bundles,
// contexts, drawables, sounds and the soft keyboard. Sounds and the keyboard write one line each
// to standard error, as the handheld stand-in shows them.
using System;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        readonly View _content = new View();

        /// <summary>Android gives every app its own files folder, the personal folder.</summary>
        public Activity()
        {
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
        }

        public View CurrentFocus { get; set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>Only the content view (Android.Resource.Id.Content) is held.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            // Only the content id finds a view in this stub; Android searches the activity's whole
            // view hierarchy for any id.
            return id == Android.Resource.Id.Content ? _content as T : null;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IBinder
    {
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string InputMethodService = "input_method";

        /// <summary>Every resource id gives a blank drawable; there are no pictures here.</summary>
        public Drawable GetDrawable(int id)
        {
            return new Drawable(id);
        }

        public object GetSystemService(string name)
        {
            // Names other than the input method service give null in this stub, while Android
            // returns a service for each of its defined names.
            return name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public Drawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Notification = 5
    }

    public enum Tone
    {
        PropAck = 25
    }

    public class ToneGenerator
    {
        readonly Stream _stream;
        readonly int _volume;

        public ToneGenerator(Stream streamType, int volume)
        {
            _stream = streamType;
            _volume = volume;
        }

        public bool StartTone(Tone toneType, int durationMs)
        {
            // Always returns true in this stub; Android returns false when the tone could not
            // start.
            Console.Error.WriteLine($"sound: tone {toneType} {durationMs}ms ({_stream}, volume {_volume})");
            return true;
        }
    }
}

namespace Android.Views
{
    public enum SoundEffects
    {
        Click = 0
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        CenterVertical = 16
    }

    public class View
    {
        public Android.OS.IBinder WindowToken { get; } = new WindowBinder();

        public void PlaySoundEffect(SoundEffects soundConstant)
        {
            Console.Error.WriteLine("sound: " + soundConstant.ToString().ToLowerInvariant());
        }

        class WindowBinder : Android.OS.IBinder
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            Console.Error.WriteLine("keyboard: hidden");
            return windowToken != null;
        }
    }
}
