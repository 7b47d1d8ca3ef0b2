// Namespaces that the screens import with using but take no type from.
namespace Bravatec.Xamarin.Forms.ViewModels
{
    /// <summary>
    /// Empty and internal, this class gives the namespace a declared member so that a using
    /// directive for it compiles; nothing creates it.
    /// </summary>
    internal class NamespacePlaceholder
    {
    }
}

namespace CustomControls
{
    /// <summary>
    /// The same empty placeholder; the repeated class name does not clash because each one sits in
    /// a different namespace.
    /// </summary>
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Controls
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Shell.Controls
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Serivce
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Shell.LegacyModels
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Shell.Controls.Legacy
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Forms.Serialization
{
    internal class NamespacePlaceholder
    {
    }
}

namespace Bravatec.Xamarin.Core
{
    internal class NamespacePlaceholder
    {
    }
}
