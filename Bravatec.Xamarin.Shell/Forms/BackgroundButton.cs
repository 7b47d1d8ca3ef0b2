using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A button drawn on its background colour.
    /// </summary>
    public class BackgroundButton : Button
    {
    }
}
