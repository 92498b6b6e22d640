/*
 * Decodes an image file at the given path into a bitmap, and returns null for an empty path or
 * when decoding throws.
 */
using System;
using Android.Graphics;

namespace MyDaltenia
{
    public static class AndroidApp
    {
        public static Bitmap GetAndRotateBitmap(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return null;
                return BitmapFactory.DecodeFile(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
