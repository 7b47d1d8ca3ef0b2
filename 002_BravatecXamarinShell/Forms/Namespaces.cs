// Namespaces that the screens import with using but take no type from.
namespace Bravatec.Xamarin.Forms.ViewModels
{
    internal class NamespacePlaceholder
    {
    }
}
