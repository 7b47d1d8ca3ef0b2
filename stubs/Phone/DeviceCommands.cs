// Stand-in for the phone: the device's own settings (network, location) and a debugging call into the app's settings
// manager, as a developer would make on a device. Not a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuaviVik.Stubs.Android;
using Xamarin.Forms;

namespace QuaviVik.Phone
{
    public sealed partial class Phone
    {
        readonly List<string> _said = new List<string>();
        int _saidShown;

        /// <summary>network on|off: whether the device has a network.</summary>
        void Network(string state)
        {
            QuaviVik.Stubs.DeviceBridge.NetworkAvailable = state != "off";
        }

        /// <summary>location PROVIDER LAT LON: an enabled provider with that last fix; location off: none enabled.</summary>
        void Location(string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && words[0] == "off")
            {
                foreach (var provider in AndroidDevice.Location.Providers.Keys.ToList())
                    AndroidDevice.Location.Providers[provider] = false;
                return;
            }
            if (words.Length != 3)
                throw new UsageException("location PROVIDER LAT LON, or location off");
            AndroidDevice.Location.Providers[words[0]] = true;
            AndroidDevice.Location.LastKnown[words[0]] = new global::Android.Locations.Location(words[0])
            {
                Latitude = double.Parse(words[1], CultureInfo.InvariantCulture),
                Longitude = double.Parse(words[2], CultureInfo.InvariantCulture)
            };
        }

        /// <summary>call METHOD [ARG ...]: calls the app's settings manager and says what it returned.</summary>
        void Call(string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                throw new UsageException("call METHOD [ARG ...]");
            var manager = DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>() ?? throw new UsageException("no ISettingsManager is registered");
            var method = manager.GetType().GetMethods().FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == words.Length - 1)
                ?? throw new UsageException("the settings manager has no " + words[0] + " taking " + (words.Length - 1) + " values");
            Do(() =>
            {
                var result = method.Invoke(manager, words.Skip(1).Cast<object>().ToArray());
                if (result is Bravatec.Xamarin.Forms.MediaPicker picker)
                    picker.Completed += (s, e) => Say("picked " + picker.FilePath);
                Say(words[0] + " = " + Describe(result));
            });
        }

        void Say(string line)
        {
            lock (_said)
                _said.Add(line);
        }

        static string Describe(object result)
        {
            switch (result)
            {
                case null: return "null";
                case string text: return text;
                case Xamarin.Forms.Maps.Position p: return p.Latitude.ToString(CultureInfo.InvariantCulture) + ", " + p.Longitude.ToString(CultureInfo.InvariantCulture);
                case byte[] bytes: return bytes.Length + " bytes";
                case IEnumerable list: return "[" + string.Join(", ", list.Cast<object>()) + "]";
                default: return result.GetType().Name;
            }
        }

        void RenderSaid()
        {
            lock (_said)
                foreach (var line in _said.Skip(_saidShown))
                    Line(0, "-> " + line);
            _saidShown = _said.Count;
        }
    }
}
