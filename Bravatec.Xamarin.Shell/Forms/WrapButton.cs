using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A button whose text may run over several lines.
    /// </summary>
    public class WrapButton : Button
    {
    }
}
