// Stand-in for ImageAndVideoPicker (device photo picker plug-in): there is no gallery. Browsing "picks" a blank
// PNG image that it writes under Application.persistentDataPath, and on the next frame raises onImageSelect and
// onImageLoad with its path and texture, as the plug-in does when the user has chosen a photo.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ImageAndVideoPicker
{
    public enum ImageOrientation
    {
        Normal
    }

    public static class PickerEventListener
    {
        public static event Action<string, ImageOrientation> onImageSelect;
        public static event Action<string, Texture2D, ImageOrientation> onImageLoad;
        public static event Action<string> onError;
        public static event Action onCancel;

        internal static void ImagePicked(string path, Texture2D texture)
        {
            onImageSelect?.Invoke(path, ImageOrientation.Normal);
            onImageLoad?.Invoke(path, texture, ImageOrientation.Normal);
        }

        internal static void Failed(string error)
        {
            onError?.Invoke(error);
        }
    }

    public static class AndroidPicker
    {
        const int Size = 512;
        static readonly object gate = new object();
        static readonly List<Action> later = new List<Action>();

        static AndroidPicker()
        {
            Engine.AddTicker(RunLater);
        }

        public static void BrowseImage(bool cropping, int aspectX, int aspectY)
        {
            lock (gate) later.Add(Pick);
        }

        static void Pick()
        {
            string path = Path.Combine(Application.persistentDataPath, "picked-image.png");
            byte[] png = ImageSize.BlankPng(Size, Size);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, png);
            }
            catch (Exception e)
            {
                PickerEventListener.Failed(e.Message);
                return;
            }
            var texture = new Texture2D(Size, Size) { name = "picked-image" };
            texture.LoadImage(png);
            PickerEventListener.ImagePicked(path, texture);
        }

        static void RunLater(float deltaTime)
        {
            Action[] due;
            lock (gate)
            {
                due = later.ToArray();
                later.Clear();
            }
            foreach (var action in due) Engine.Guard(action);
        }
    }
}
