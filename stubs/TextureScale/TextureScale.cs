// Stand-in for TextureScale (texture resizing helper shipped with the picker plug-in): pixels are blank, so
// resizing only changes the texture's size.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        texture.width = newWidth;
        texture.height = newHeight;
    }
}
