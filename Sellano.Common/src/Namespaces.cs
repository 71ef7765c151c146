// Namespaces that callers import but take nothing from yet. A namespace reaches other assemblies
// only through a type declared in it, hence one empty internal class in each.

namespace Sellano.Common.Timing
{
    internal static class NamespaceHolder
    {
    }
}

namespace Sellano.Common.Extensions
{
    internal static class NamespaceHolder
    {
    }
}

namespace Sellano.Common.Interfaces
{
    internal static class NamespaceHolder
    {
    }
}
