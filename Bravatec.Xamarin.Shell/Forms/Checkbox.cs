using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Controls
{
    /// <summary>
    /// A box the user ticks: a tap turns IsChecked over and raises OnCheckChanged. Setting IsChecked in code raises
    /// nothing; FireCheckChange raises it as a tap would.
    /// </summary>
    public class Checkbox : ContentView
    {
        private readonly Label _box = new Label { Text = "[ ]", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        private bool _isChecked;

        public Checkbox()
        {
            Content = _box;
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    IsChecked = !IsChecked;
                    FireCheckChange();
                })
            });
        }

        public event EventHandler OnCheckChanged;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                _box.Text = value ? "[x]" : "[ ]";
            }
        }

        public void FireCheckChange()
        {
            OnCheckChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
