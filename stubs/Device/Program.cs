// Stand-in for the Zebra handheld and its screen: starts the app's MainLauncher activity as
// Android does, runs its main thread, prints what the screen holds after each typed command and
// answers the dialogs (see shared/device.md). It knows the app only through Xamarin.Forms and the
// activity attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Android.App;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace ScanOrders.Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The handheld's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            var info = (DeviceInfoImplementation)CrossDeviceInfo.Current;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--model") info.Model = args[i + 1];
                else if (args[i] == "--manufacturer") info.Manufacturer = args[i + 1];
            }
            new Handheld().Run();
        }
    }

    sealed class Handheld
    {
        sealed class PageAlert
        {
            public AlertArguments Args;
            public override string ToString() =>
                $"-- alert \"{Args.Title}\": {Args.Message} [{Args.Accept}]" + (Args.Cancel == null ? "" : $" [{Args.Cancel}]");
        }

        readonly List<object> _dialogs = new List<object>();
        readonly Dictionary<Entry, EntryRenderer> _renderers = new Dictionary<Entry, EntryRenderer>();
        readonly Dictionary<Element, string> _names = new Dictionary<Element, string>();
        Activity _activity;
        Page _shown;

        public void Run()
        {
            var app = AppDomain.CurrentDomain.GetAssemblies().Concat(new[] { Assembly.Load("ScanOrders") }).Distinct();
            Type launcher = app.SelectMany(a => a.GetTypes()).First(t =>
                t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            _activity = (Activity)Activator.CreateInstance(launcher);
            launcher.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(_activity, new object[] { null });
            // Page alerts are not drawn, unlike on Android, where the platform opens an alert
            // dialog for this message; each alert is queued in _dialogs and waits there until
            // Answer sets its result.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName,
                (page, alert) => _dialogs.Add(new PageAlert { Args = alert }));

            Settle();
            Print();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "quit")
                    return;
                string error;
                try
                {
                    error = Execute(line);
                    Settle();
                }
                catch (TargetInvocationException e)
                {
                    error = null;
                    Console.Error.WriteLine("exception: " + e.InnerException);
                }
                catch (Exception e)
                {
                    error = null;
                    Console.Error.WriteLine("exception: " + e);
                }
                if (error != null)
                    Console.WriteLine(error);
                else
                    Print();
            }
        }

        NavigationPage Main => (NavigationPage)Application.Current.MainPage;

        Page Top => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Main.CurrentPage;

        /// <summary>Runs the main thread until idle, telling pages that come on or leave the screen.</summary>
        void Settle()
        {
            MainThread.Instance.RunUntilIdle();
            while (Top != _shown)
            {
                _shown?.SendDisappearing();
                _shown = Top;
                _shown.IsPlatformEnabled = true;
                _shown.SendAppearing();
                MainThread.Instance.RunUntilIdle();
            }
        }

        // ---- what the screen holds ----

        void Name(object owner)
        {
            foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(owner) is Element e && !_names.ContainsKey(e))
                    _names[e] = f.Name;
        }

        string NameOf(Element e) => _names.TryGetValue(e, out var n) ? n : e.GetType().Name;

        /// <summary>The visible elements of the top page, in order.</summary>
        IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement v && !v.IsVisible)
                yield break;
            yield return e;
            if (e is ListView)
                yield break;
            foreach (var child in ((IElementController)e).LogicalChildren)
                foreach (var x in Visible(child))
                    yield return x;
        }

        /// <summary>The visible elements of the top page; one with no x:Name is called by its type and number, e.g. Entry2.</summary>
        IEnumerable<Element> Screen()
        {
            Name(Top);
            var elements = Visible(Top).ToList();
            foreach (var group in elements.Where(e => !_names.ContainsKey(e) && (e is Entry || e is Button || e is ListView || e is DatePicker)).GroupBy(e => e.GetType().Name))
            {
                int n = 0;
                foreach (var e in group)
                    _names[e] = group.Key + ++n;
            }
            return elements;
        }

        IReadOnlyList<Cell> Rows(ListView list)
        {
            var rows = new List<Cell>();
            if (list.ItemsSource == null)
                return rows;
            int count = list.ItemsSource.Cast<object>().Count();
            for (int i = 0; i < count; i++)
            {
                var cell = list.TemplatedItems[i];
                Name(cell);
                rows.Add(cell);
            }
            return rows;
        }

        EntryRenderer Renderer(Entry entry)
        {
            if (!_renderers.TryGetValue(entry, out var renderer))
            {
                Type type = Registrar.Registered.GetHandlerType(entry.GetType()) ?? typeof(EntryRenderer);
                renderer = (EntryRenderer)Activator.CreateInstance(type, _activity);
                renderer.SetElement(entry);
                _renderers[entry] = renderer;
            }
            return renderer;
        }

        string Show(Element e)
        {
            switch (e)
            {
                case Button b:
                    return $"[{NameOf(b)}: {Flat(b.Text)}]" + (b.IsEnabled ? "" : " (disabled)");
                case Entry en:
                    var control = Renderer(en).Control;
                    string text = en.IsPassword ? new string('*', control.Text.Length) : control.Text;
                    return $"{NameOf(en)}: [{text}]" + ((control.Gravity & Android.Views.GravityFlags.Right) == Android.Views.GravityFlags.Right ? " (right)" : "");
                case DatePicker d:
                    return $"{NameOf(d)}: {d.Date:yyyy-MM-dd}";
                case Label l:
                    return string.IsNullOrEmpty(l.Text) ? null : Flat(l.Text);
                case TextCell t:
                    return Flat(t.Text) + (string.IsNullOrEmpty(t.Detail) ? "" : " | " + Flat(t.Detail));
                case ViewCell c:
                    return string.Join(" | ", Visible(c.View).Select(Show).Where(s => s != null));
                default:
                    return null;
            }
        }

        static string Flat(string text) => (text ?? "").Replace("\r", "").Replace("\n", " ");

        void Print()
        {
            Console.WriteLine("== " + Top.GetType().Name);
            foreach (var e in Screen())
            {
                if (e is ListView list)
                {
                    Console.WriteLine(NameOf(list) + ":");
                    var rows = Rows(list);
                    for (int i = 0; i < rows.Count; i++)
                        Console.WriteLine($"  {i}: {Show(rows[i])}");
                }
                else if (Show(e) is string s)
                    Console.WriteLine(s);
            }
            foreach (var d in Dialogs())
                Console.WriteLine(d);
            Console.WriteLine();
        }

        IEnumerable<object> Dialogs()
        {
            _dialogs.RemoveAll(d => d is OpenDialog o && !UserDialogs.Open.Contains(o));
            foreach (var o in UserDialogs.Open.Where(o => !_dialogs.Contains(o)))
                _dialogs.Add(o);
            return _dialogs;
        }

        // ---- commands ----

        string Execute(string line)
        {
            var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
            string Word(int i) => i < words.Count ? words[i] : "";
            switch (words[0])
            {
                case "screen":
                case "wait":
                    return null;
                case "tap":
                    return Tap(Word(1));
                case "type":
                    return Find<Entry>(Word(1), out var entry) ?? Type(entry, string.Join(" ", words.Skip(2)));
                case "pick":
                    return Row(Word(1), Word(2), (list, index, cell) => { list.NotifyRowTapped(index, cell); return null; });
                case "row" when Word(3) == "type":
                    return Row(Word(1), Word(2), (list, index, cell) =>
                    {
                        var rowEntry = Visible(((ViewCell)cell).View).OfType<Entry>().FirstOrDefault();
                        return rowEntry == null ? "row has no entry" : Type(rowEntry, string.Join(" ", words.Skip(4)));
                    });
                case "row" when Word(3) == "menu":
                    return Row(Word(1), Word(2), (list, index, cell) =>
                    {
                        // The menu item is found by its text and activated at once, without the
                        // long press that brings up context actions on Android.
                        var item = cell.ContextActions.FirstOrDefault(a => a.Text == Word(4));
                        if (item == null)
                            return "no menu item " + Word(4);
                        ((IMenuItemController)item).Activate();
                        return null;
                    });
                case "date":
                    if (Find<DatePicker>(Word(1), out var picker) is string err)
                        return err;
                    // The date is set directly, with no picker dialog to open and confirm as on
                    // Android.
                    picker.Date = DateTime.ParseExact(Word(2), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    return null;
                case "ok":
                case "yes":
                case "no":
                    return Answer(words[0]);
                case "choose":
                    return Answer(Word(1));
                case "back":
                    Back();
                    return null;
                default:
                    return "unknown command: " + words[0];
            }
        }

        string Find<T>(string name, out T found) where T : Element
        {
            found = Screen().OfType<T>().FirstOrDefault(e => NameOf(e) == name);
            return found == null ? $"no {typeof(T).Name.ToLowerInvariant()} named {name}" : null;
        }

        string Tap(string what)
        {
            var target = Screen().OfType<View>().FirstOrDefault(e => NameOf(e) == what)
                ?? Screen().OfType<Button>().FirstOrDefault(b => Flat(b.Text).Trim() == what);
            if (target is Button button)
            {
                if (button.IsEnabled)
                    button.SendClicked();
                return null;
            }
            var taps = target?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps == null || taps.Count == 0)
                return "nothing to tap named " + what;
            // Every tap recognizer fires once, whatever its NumberOfTapsRequired, whereas on
            // Android a recognizer asking for two taps needs a double tap.
            taps.ForEach(t => t.SendTapped(target));
            return null;
        }

        /// <summary>Focus the entry, key the text in through its native control, then leave it.</summary>
        string Type(Entry entry, string text)
        {
            var control = Renderer(entry).Control;
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            // The field is emptied first, whereas keys on a device go in at the cursor beside any
            // text already there; the command thus replaces the whole value.
            control.Text = "";
            control.Type(text);
            entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        string Row(string name, string number, Func<ListView, int, Cell, string> act)
        {
            if (Find<ListView>(name, out var list) is string err)
                return err;
            var rows = Rows(list);
            if (!int.TryParse(number, out int index) || index < 0 || index >= rows.Count)
                return $"{name} has no row {number}";
            return act(list, index, rows[index]);
        }

        string Answer(string choice)
        {
            // A loading dialog can only be cancelled by name (choose "Cancel").
            bool named = choice != "ok" && choice != "yes" && choice != "no";
            var dialog = Dialogs().LastOrDefault(d => named || !(d is OpenDialog o && o.Kind == "loading"));
            if (dialog == null)
                return "no dialog is open";
            if (dialog is PageAlert alert)
            {
                bool accept = choice != "no" && choice != alert.Args.Cancel;
                _dialogs.Remove(alert);
                alert.Args.SetResult(accept);
                return null;
            }
            var open = (OpenDialog)dialog;
            string pick = choice == "ok" || choice == "yes" ? open.Choices.FirstOrDefault()
                : choice == "no" ? open.Choices.Skip(1).FirstOrDefault() : choice;
            return pick != null && open.Answer(pick) ? null : "the dialog has no choice " + choice;
        }

        /// <summary>The phone's back button.</summary>
        void Back()
        {
            var navigation = Application.Current.MainPage.Navigation;
            var modal = navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    navigation.PopModalAsync();
            }
            else if (!Main.SendBackButtonPressed())
                Environment.Exit(0);
        }
    }
}
