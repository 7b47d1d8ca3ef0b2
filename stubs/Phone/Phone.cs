// Stand-in for the phone (the device, its screen and its user's fingers): it starts an activity as Android would,
// shows the page on top as text and takes typed commands. Not a device; Program.cs and tests drive this class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using QuaviVik.Stubs;
using QuaviVik.Stubs.Android;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Activity = Android.App.Activity;
using Bundle = Android.OS.Bundle;
using Intent = Android.Content.Intent;

namespace QuaviVik.Phone
{
    /// <summary>
    /// One phone (one at a time in a process: Xamarin.Forms and the device state are static). Start runs an activity
    /// on the UI thread; Run takes a command, runs it on the UI thread, waits until the app is idle and returns the screen.
    /// </summary>
    public sealed partial class Phone : IDisposable
    {
        public const string Commands = "show, tap N, type N TEXT, pick N ITEM, scroll N, back, answer TEXT, sleep, resume, away MINUTES, wait SECONDS, link URL, push KEY VALUE, network on|off, location PROVIDER LAT LON|off, call METHOD [ARG ...], quit";

        readonly List<object> _targets = new List<object>();
        readonly List<object> _dialogs = new List<object>();
        readonly List<Exception> _crashes = new List<Exception>();
        readonly List<string> _opened = new List<string>();
        readonly object _askLock = new object();
        readonly SemaphoreSlim _answered = new SemaphoreSlim(0);
        int _crashesShown;
        int _openedShown;
        string _question;
        string _reply;
        bool _asleep;
        VisualElement _focused;
        Type _activityType;
        TimeSpan _clockOffset;

        public Phone(string server = null, string filesFolder = null, int apiLevel = 33, int playServices = 0)
        {
            AndroidDevice.Reset();
            AndroidDevice.ApiLevel = apiLevel;
            AndroidDevice.PlayServicesResult = playServices;
            if (filesFolder != null)
                DeviceBridge.FilesFolder = Path.GetFullPath(filesFolder);
            DeviceBridge.Answer = Ask;
            DeviceBridge.OpenUri = uri =>
            {
                lock (_opened)
                    _opened.Add(uri);
            };
            UiThread = AndroidDevice.UiThread = new UiThread();
            UiThread.AwaitingUser = () => _question != null || DialogShown != null;
            UiThread.Crashed += Crash;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => AddDialog(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => AddDialog(a));
            if (server != null)
            {
                SetServer(new Uri(server));
            }
            Push = SaveSetting;
            DeviceBridge.PlaySound = sound => Say("played " + sound);
        }

        /// <summary>--server URL, --files DIR, --api-level N, --play-services CODE.</summary>
        public static Phone FromArgs(string[] args)
        {
            string server = null, files = null;
            int api = 33, play = 0;
            if (args.Length % 2 != 0)
                throw new ArgumentException("usage: [--server URL] [--files DIR] [--api-level N] [--play-services CODE]");
            for (var i = 0; i < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--server": server = args[i + 1]; break;
                    case "--files": files = args[i + 1]; break;
                    case "--api-level": api = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    case "--play-services": play = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return new Phone(server, files, api, play);
        }

        public UiThread UiThread { get; }
        public Activity Activity { get; private set; }


        /// <summary>How long a command waits for the app to be idle before the screen is shown anyway.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>What `push KEY VALUE` does: by default the app's own ISettingsManager.Save(KEY, VALUE).</summary>
        public Action<string, string> Push { get; set; }

        public IReadOnlyList<Exception> Crashes => _crashes;

        /// <summary>Where each crash's full exception is written (the program: standard error).</summary>
        public TextWriter CrashLog { get; set; }
        public IReadOnlyList<string> OpenedUris => _opened;

        /// <summary>The dialog on top (AlertArguments or ActionSheetArguments), if any.</summary>
        public object DialogShown
        {
            get
            {
                lock (_dialogs)
                    return _dialogs.LastOrDefault();
            }
        }

        /// <summary>The question the device waits on (DeviceBridge.Answer), if any.</summary>
        public string Question => _question;

        /// <summary>
        /// Moves DateTime.Now forward (for the whole process) by swapping the local time zone for one with a larger
        /// offset, so no code has to change. At most about 14 hours; Dispose sets it back.
        /// </summary>
        public TimeSpan ClockOffset
        {
            get => _clockOffset;
            set
            {
                TimeZoneInfo.ClearCachedData();
                var zone = TimeZoneInfo.CreateCustomTimeZone("phone", TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow) + value, "phone", "phone");
                _clockOffset = value;
                var cache = typeof(TimeZoneInfo).GetField("s_cachedData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                cache.GetType().GetField("_localTimeZone", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cache, zone);
            }
        }

        /// <summary>
        /// Hands the back end's address to the app.
        /// </summary>
        public static void SetServer(Uri url)
        {
            Bravatec.Xamarin.Forms.Options.BravatecApiBaseUrl = url;
        }

        /// <summary>Starts the activity as Android would (constructor, OnCreate, OnStart, OnResume); the intent defaults to ACTION_MAIN.</summary>
        public string Start(Type activityType, Intent intent = null, Bundle savedState = null)
        {
            _activityType = activityType;
            _asleep = false;
            Do(() =>
            {
                Activity = null;
                Activity = (Activity)Activator.CreateInstance(activityType);
                Activity.Intent = intent ?? new Intent(Intent.ActionMain);
                Activity.PerformCreate(savedState);
                if (!Activity.IsFinishing)
                {
                    Activity.PerformStart();
                    Activity.PerformResume();
                }
            });
            return Settle(null);
        }

        /// <summary>Runs one command (see Commands) and returns the screen after it.</summary>
        public string Run(string command)
        {
            var words = (command ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length > 0 ? words[0].ToLowerInvariant() : "show";
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var first = rest.Split(' ', 2)[0];
            var second = rest.Split(' ', 2).ElementAtOrDefault(1) ?? "";
            string note = null;
            try
            {
                if (_question != null && verb != "answer" && verb != "back" && verb != "show" && verb != "quit")
                    throw new UsageException("the phone is waiting for an answer");
                switch (verb)
                {
                    case "show": break;
                    case "tap": var tapped = Target(rest); note = Act(() => Tap(tapped)); break;
                    case "type": var typed = Target(first); note = Act(() => TypeInto(typed, second)); break;
                    case "pick": var picked = Target(first); note = Act(() => Pick(picked, second)); break;
                    case "scroll": var scrolled = Target(rest); note = Act(() => Scroll(scrolled)); break;
                    case "back": Back(); break;
                    case "answer": Answer(rest); break;
                    case "sleep": Sleep(); break;
                    case "resume": Resume(); break;
                    case "away": Away(TimeSpan.FromMinutes(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                    case "link": Link(rest); break;
                    case "push": Do(() => Push(first, second)); break;
                    case "network": Network(rest); break;
                    case "location": Location(rest); break;
                    case "call": Call(rest); break;
                    case "quit": Dispose(); return "bye";
                    default: throw new UsageException("unknown command; commands: " + Commands);
                }
            }
            catch (Exception e) when (e is UsageException || e is FormatException || e is ArgumentException)
            {
                note = e.Message;
            }
            return Settle(note);
        }

        /// <summary>Shows the first screen, then runs each line of input as a command until quit or the end of input.</summary>
        public void RunConsole(Type activityType, TextReader input, TextWriter output)
        {
            output.WriteLine(Start(activityType));
            string line;
            while ((line = input.ReadLine()) != null)
            {
                output.WriteLine(Run(line));
                if (line.Trim() == "quit")
                    break;
            }
        }

        /// <summary>Waits until the app is idle (see UiThread); false when it was still busy after MaxWait.</summary>
        public bool WaitIdle() => UiThread.WaitIdle(MaxWait);

        /// <summary>Runs work on the UI thread and returns its result; what it throws comes back to the caller.</summary>
        public T OnUi<T>(Func<T> work) => UiThread.Run(work);

        public void OnUi(Action work) => UiThread.Run(work);

        /// <summary>The screen as text, without waiting.</summary>
        public string Screen() => _question != null ? Render() : UiThread.Run(Render);

        public void Sleep()
        {
            var activity = Running;
            Do(() =>
            {
                activity.PerformPause();
                activity.PerformStop();
            });
            _asleep = true;
        }

        /// <summary>Brings the app back; a finished activity is started again, as from the launcher.</summary>
        public void Resume()
        {
            if (Activity == null || Activity.IsFinishing)
            {
                Start(_activityType ?? throw new UsageException("no activity was started"));
                return;
            }
            Do(() =>
            {
                Activity.PerformRestart();
                Activity.PerformStart();
                Activity.PerformResume();
            });
            _asleep = false;
        }

        /// <summary>Sleep, move the clock forward, resume.</summary>
        public void Away(TimeSpan time)
        {
            Sleep();
            ClockOffset += time;
            Resume();
        }

        /// <summary>An app link (ACTION_VIEW): OnNewIntent on the running activity (SingleTop), else a new activity started with it.</summary>
        public void Link(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            if (Activity == null || Activity.IsFinishing)
            {
                Start(_activityType ?? throw new UsageException("no activity was started"), intent);
                return;
            }
            Do(() =>
            {
                if (_asleep)
                {
                    Activity.PerformRestart();
                    Activity.PerformStart();
                }
                else
                    Activity.PerformPause();
                Activity.PerformNewIntent(intent);
                Activity.PerformResume();
            });
            _asleep = false;
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            if (_question != null)
                Reply(null);
            UiThread.Dispose();
            if (_clockOffset != TimeSpan.Zero)
            {
                TimeZoneInfo.ClearCachedData();
                _clockOffset = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// A push's value is stored where the app reads it, through the app's own ISettingsManager, as the push
        /// receiver would.
        /// </summary>
        static void SaveSetting(string key, string value)
        {
            var manager = DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>() ?? throw new UsageException("no ISettingsManager is registered");
            manager.Save(key, value);
        }

        string Settle(string note)
        {
            UiThread.WaitIdle(MaxWait);
            return (note == null ? "" : "! " + note + "\n") + Screen();
        }

        void Crash(Exception e)
        {
            lock (_crashes)
                _crashes.Add(e);
            CrashLog?.WriteLine("crash: " + e);
        }

        /// <summary>Runs the user's action on the UI thread; what it throws crashes the app (shown on the screen).</summary>
        string Act(Func<string> work)
        {
            try
            {
                return UiThread.Run(work);
            }
            catch (Exception e) when (!(e is TimeoutException || e is UsageException))
            {
                Crash(e);
                return null;
            }
        }

        void Do(Action work) => Act(() =>
        {
            work();
            return null;
        });

        Activity Running => Activity != null && !Activity.IsFinishing ? Activity : throw new UsageException("the activity is not running");

        string Ask(string question)
        {
            lock (_askLock)
            {
                _reply = null;
                _question = question;
                _answered.Wait();
                return _reply;
            }
        }

        void Reply(string text)
        {
            _reply = text;
            _question = null;
            _answered.Release();
        }

        void AddDialog(object dialog)
        {
            lock (_dialogs)
                _dialogs.Add(dialog);
        }

        void Answer(string text)
        {
            if (_question != null)
            {
                Reply(text.Length == 0 ? null : text);
                return;
            }
            var dialog = DialogShown ?? throw new UsageException("nothing to answer");
            var alert = dialog as AlertArguments;
            var buttons = alert != null ? new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToArray() : Buttons((ActionSheetArguments)dialog);
            var chosen = buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase))
                ?? throw new UsageException("answer one of: " + string.Join(" / ", buttons));
            Close(dialog, () => alert.SetResult(chosen == alert.Accept), () => ((ActionSheetArguments)dialog).SetResult(chosen));
        }

        static string[] Buttons(ActionSheetArguments sheet) => (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToArray();

        void Close(object dialog, Action alertResult, Action sheetResult)
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
            Do(dialog is AlertArguments ? alertResult : sheetResult);
        }

        /// <summary>Hardware back: cancels the device's question or the dialog on top, else goes to the activity.</summary>
        void Back()
        {
            var dialog = DialogShown;
            if (_question != null)
                Reply(null);
            else if (dialog != null)
                Close(dialog, () => ((AlertArguments)dialog).SetResult(false), () => ((ActionSheetArguments)dialog).SetResult(null));
            else
            {
                var activity = Running;
                Do(() =>
                {
                    activity.OnBackPressed();
                    if (activity.IsFinishing)
                    {
                        activity.PerformPause();
                        activity.PerformStop();
                    }
                });
            }
        }

        object Target(string number)
        {
            if (!int.TryParse(number, out var n) || n < 1 || n > _targets.Count)
                throw new UsageException("no [" + number + "] on the screen");
            return _targets[n - 1];
        }

        string Tap(object target)
        {
            if (target is VisualElement v && !v.IsEnabled)
                return "that is disabled";
            switch (target)
            {
                case IButtonController button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case Row row:
                    row.List.NotifyRowTapped(row.Index, row.Cell);
                    break;
                case MenuItem action:
                    ((IMenuItemController)action).Activate();
                    break;
                case WebLink link:
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, link.View.Source, link.Url);
                    ((IWebViewController)link.View).SendNavigating(navigating);
                    if (!navigating.Cancel)
                        link.View.Source = new UrlWebViewSource { Url = link.Url };
                    break;
                case View view when Taps(view).Any():
                    foreach (var tap in Taps(view).ToList())
                        tap.SendTapped(view);
                    break;
                case VisualElement field:
                    Focus(field);
                    break;
            }
            return null;
        }

        string TypeInto(object target, string text)
        {
            if (!(target is InputView input))
                return "nothing to type into there";
            if (!input.IsEnabled)
                return "that is disabled";
            Focus(input);
            input.Text = text;
            return null;
        }

        string Pick(object target, string item)
        {
            if (target is DatePicker || target is TimePicker)
                return PickWhen((VisualElement)target, item);
            if (!(target is Picker picker))
                return "that is not a picker";
            var index = picker.Items.ToList().FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                return "no item '" + item + "'";
            Focus(picker);
            picker.SelectedIndex = index;
            Focus(null);
            return null;
        }

        /// <summary>Sets a date picker (yyyy-MM-dd) or a time picker (HH:mm) as its chooser would.</summary>
        string PickWhen(VisualElement picker, string text)
        {
            var day = default(DateTime);
            var time = default(TimeSpan);
            if (picker is DatePicker ? !DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day)
                : !TimeSpan.TryParseExact(text, @"hh\:mm", CultureInfo.InvariantCulture, out time))
                return picker is DatePicker ? "not a date (yyyy-MM-dd)" : "not a time (HH:mm)";
            Focus(picker);
            if (picker is DatePicker date)
                date.Date = day;
            else
                ((TimePicker)picker).Time = time;
            Focus(null);
            return null;
        }

        /// <summary>Scrolls the list that holds row N to its end: the list reports the scroll, then its rows appear, the last one last.</summary>
        string Scroll(object target)
        {
            if (!(target is Row row))
                return "that is not a row of a list";
            var rows = Xamarin.Forms.Platform.Android.Platform.Rows(row.List).Where(r => !r.Header).ToList();
            row.List.SendScrolled(new ScrolledEventArgs(0, Math.Max(row.List.RowHeight, 1) * rows.Count));
            foreach (var r in rows)
                row.List.SendCellAppearing(r.Cell);
            return null;
        }

        void Focus(VisualElement element)
        {
            if (_focused == element)
                return;
            _focused?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = element;
            element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        static IEnumerable<TapGestureRecognizer> Taps(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>();

        sealed class UsageException : Exception
        {
            public UsageException(string message) : base(message)
            {
            }
        }

        sealed class WebLink
        {
            public WebView View;
            public string Url;
        }

        sealed class Row
        {
            public ListView List;
            public Cell Cell;
            public int Index;
        }
    }
}
