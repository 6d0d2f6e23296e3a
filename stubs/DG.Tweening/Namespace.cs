// Stand-in for DG.Tweening (DOTween plug-in): the game only names the namespace in a using directive.
namespace DG.Tweening
{
    internal static class Namespace
    {
    }
}
