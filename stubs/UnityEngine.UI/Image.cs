// Stand-in for UnityEngine.UI.Image (Unity UI): the shown sprite (the override sprite when set) and the fill amount
// as plain values; SetNativeSize gives the rectangle the sprite's size.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        Sprite overridden;
        float fill = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get { return overridden != null ? overridden : sprite; } set { overridden = value; } }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }

        public virtual void SetNativeSize()
        {
            var shown = overrideSprite;
            // This ignores pixels per unit, which Unity's SetNativeSize divides by.
            if (shown != null) rectTransform.sizeDelta = new Vector2(shown.rect.width, shown.rect.height);
        }
    }
}
