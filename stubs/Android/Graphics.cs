// Stand-in for the phone: Android.Graphics (bitmaps hold real pixels, decoded and encoded through StbImageSharp/StbImageWriteSharp).
using System;
using System.IO;
using StandIn;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; }
        public int Height { get; }
        internal readonly byte[] Rgba;
        public bool IsRecycled { get; private set; }

        internal Bitmap(int w, int h, byte[] rgba) { Width = w; Height = h; Rgba = rgba ?? new byte[w * h * 4]; }

        public enum Config { Argb8888, Argb4444, Rgb565 }
        public enum CompressFormat { Jpeg, Png, Webp }

        public static Bitmap CreateBitmap(int w, int h, Config config) => new Bitmap(w, h, null);

        public static Bitmap CreateScaledBitmap(Bitmap src, int w, int h, bool filter)
        {
            var dst = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // Scaling is always nearest-neighbour here: filter is ignored, whereas Android
                    // smooths the result when filter is true.
                    int sx = x * src.Width / w, sy = y * src.Height / h;
                    Buffer.BlockCopy(src.Rgba, (sy * src.Width + sx) * 4, dst, (y * w + x) * 4, 4);
                }
            return new Bitmap(w, h, dst);
        }

        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h) => CreateBitmap(src, x, y, w, h, null, false);
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h, Matrix m, bool filter)
        {
            var dst = new byte[w * h * 4];
            for (int r = 0; r < h; r++)
                Buffer.BlockCopy(src.Rgba, ((y + r) * src.Width + x) * 4, dst, r * w * 4, w * 4);
            var b = new Bitmap(w, h, dst);
            // Only the matrix's rotation is applied, rounded to quarter turns by Rotated. Android
            // applies the full matrix, including scale and arbitrary angles.
            return m != null && (m.Degrees % 360) != 0 ? b.Rotated(m.Degrees) : b;
        }

        Bitmap Rotated(float degrees)
        {
            int turns = ((int)Math.Round(degrees / 90) % 4 + 4) % 4;
            var b = this;
            for (int i = 0; i < turns; i++)
            {
                var d = new byte[b.Rgba.Length];
                for (int y = 0; y < b.Height; y++)
                    for (int x = 0; x < b.Width; x++)
                        Buffer.BlockCopy(b.Rgba, (y * b.Width + x) * 4, d, (x * b.Height + (b.Height - 1 - y)) * 4, 4);
                b = new Bitmap(b.Height, b.Width, d);
            }
            return b;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var w = new StbImageWriteSharp.ImageWriter();
            // Webp is written as JPEG here, unlike Android, which encodes WebP.
            if (format == CompressFormat.Png)
                w.WritePng(Rgba, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            else
                w.WriteJpg(Rgba, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return true;
        }

        public int GetPixel(int x, int y)
        {
            int i = (y * Width + x) * 4;
            return (Rgba[i + 3] << 24) | (Rgba[i] << 16) | (Rgba[i + 1] << 8) | Rgba[i + 2];
        }

        /// <summary>
        /// This only sets the flag and the pixels stay readable, whereas Android throws when a
        /// recycled bitmap is read.
        /// </summary>
        public void Recycle() { IsRecycled = true; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream s)
        {
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return DecodeByteArray(ms.ToArray(), 0, (int)ms.Length);
        }
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(data[offset..(offset + length)], StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                return new Bitmap(img.Width, img.Height, img.Data);
            }
            catch (Exception) { return null; }
        }
        public static Bitmap DecodeFile(string path) => File.Exists(path) ? DecodeByteArray(File.ReadAllBytes(path), 0, (int)new FileInfo(path).Length) : null;
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var name = Phone.ResourceName("Drawable", id);
            using var s = name == null ? null : Phone.AppResource("drawable." + name + ".png");
            return s == null ? Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888) : DecodeStream(s);
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Degrees;
        public void PostRotate(float degrees) => Degrees += degrees;
        public bool PreRotate(float degrees) { Degrees += degrees; return true; }
    }

    public struct Color
    {
        /// <summary>
        /// Every colour here is the same zero value and ToArgb gives 0, unlike Android, where each
        /// named or parsed colour keeps its own value.
        /// </summary>
        public int ToArgb() => 0;
        public static Color Black => new Color();
        public static Color White => new Color();
        public static Color Transparent => new Color();
        public static Color Red => new Color();
        public static Color Green => new Color();
        public static Color ParseColor(string s) => new Color();
        public static Color Rgb(int r, int g, int b) => new Color();
        public static Color Argb(int a, int r, int g, int b) => new Color();
    }

    public class Typeface : Java.Lang.Object { }
    public enum TypefaceStyle { Normal, Bold }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int ResourceId { get; set; }

        /// <summary>The drawable a resource id names: an &lt;animation-list&gt; file gives an AnimationDrawable.</summary>
        internal static Drawable Of(int id)
        {
            var name = Phone.ResourceName("Drawable", id);
            using var s = name == null ? null : Phone.AppResource("drawable." + name + ".xml");
            var d = s != null && System.Xml.Linq.XElement.Load(s).Name.LocalName == "animation-list" ? new AnimationDrawable() : new Drawable();
            d.ResourceId = id;
            return d;
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap b) { Bitmap = b; }
        public BitmapDrawable(Android.Content.Res.Resources r, Bitmap b) { Bitmap = b; }
        public Bitmap Bitmap { get; }
    }

    public class AnimationDrawable : Drawable
    {
        public bool IsRunning { get; private set; }
        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }
}
