// Stand-in for UnityEngine.Canvas, CanvasGroup and RectTransformUtility (Unity engine): the root of the UI and a
// group's alpha and input flags as plain values; nothing is drawn, a screen point is tested against a rectangle's
// corners by plain arithmetic.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null) return false;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
    }
}
