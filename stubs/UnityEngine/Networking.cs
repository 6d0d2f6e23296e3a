// Stand-in for the UnityEngine.Networking namespace (Unity engine): the game names it in using directives only
// (its HTTP goes through WWW), so it holds one plain type.
namespace UnityEngine.Networking
{
    public sealed class UnityWebRequest
    {
        UnityWebRequest() { }
    }
}
