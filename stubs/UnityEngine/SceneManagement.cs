// Stand-in for the UnityEngine.SceneManagement namespace (Unity engine): the game names it in using directives
// only (its scenes are prefabs under one Canvas), so it holds one plain type.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { }
}
