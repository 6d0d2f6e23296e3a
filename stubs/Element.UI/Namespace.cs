// Stand-in for Element.UI (UI plug-in): the game only names the namespace in a using directive.
namespace Element.UI
{
    internal static class Namespace
    {
    }
}
