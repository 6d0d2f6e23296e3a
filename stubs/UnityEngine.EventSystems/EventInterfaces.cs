// Stand-in for the UnityEngine.EventSystems handler interfaces (Unity UI) that the game's components implement.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IDragHandler : IEventSystemHandler
    {
    }
}
