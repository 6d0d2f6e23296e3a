// Stand-in for SimpleJSON (JSON plug-in): the game only names the namespace in a using directive.
namespace SimpleJSON
{
    internal static class Namespace
    {
    }
}
