/*
 * Holds a titled value, its total and a Xamarin.Forms Color, all settable.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    class Status
    {
        public string Title { get; set; }
        public float Value { get; set; }
        public Color Hex { get; set; }
        public float Total { get; set; }
    }
}
