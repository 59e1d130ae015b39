// Stand-in for the host's API (namespace PaintDotNet): the image editor that loads the plug-in is
// not rebuilt; these are only the members that the plug-in, the example and the tests call.
using System;
using System.Drawing;

namespace PaintDotNet
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginSupportInfoAttribute : Attribute
    {
        public PluginSupportInfoAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// The class implementing IPluginSupportInfo that the host creates to read the support info.
        /// </summary>
        public Type Type { get; }

        public string DisplayName { get; set; }
    }

    public interface IPluginSupportInfo
    {
        string DisplayName { get; }
        string Author { get; }
        string Copyright { get; }
        Version Version { get; }
    }

    public struct ColorBgra
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;

        public static ColorBgra FromBgra(byte b, byte g, byte r, byte a)
        {
            ColorBgra color;
            color.B = b;
            color.G = g;
            color.R = r;
            color.A = a;
            return color;
        }

        /// <summary>
        /// An opaque colour as 0xRRGGBB; a colour that is not opaque is refused.
        /// </summary>
        public static int ToOpaqueInt32(ColorBgra color)
        {
            if (color.A != 255)
                throw new ArgumentException("The colour is not opaque", nameof(color));
            return (color.R << 16) | (color.G << 8) | color.B;
        }

        public static ColorBgra FromOpaqueInt32(int color)
        {
            return FromBgra((byte)color, (byte)(color >> 8), (byte)(color >> 16), 255);
        }
    }

    public class Surface
    {
        readonly ColorBgra[] pixels;

        public Surface(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new ColorBgra[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        public Rectangle Bounds
        {
            get { return new Rectangle(0, 0, Width, Height); }
        }

        public ColorBgra this[int x, int y]
        {
            get { return pixels[Index(x, y)]; }
            set { pixels[Index(x, y)] = value; }
        }

        int Index(int x, int y)
        {
            if (!Bounds.Contains(x, y))
                throw new ArgumentOutOfRangeException("(" + x + ", " + y + ") is off the surface");
            return y * Width + x;
        }
    }

    /// <summary>
    /// Paint.NET's PdnRegion can hold any shape and GetBoundsInt gives its bounding box; here it
    /// only holds a rectangle and returns it unchanged.
    /// </summary>
    public class PdnRegion
    {
        readonly Rectangle bounds;

        public PdnRegion(Rectangle bounds)
        {
            this.bounds = bounds;
        }

        public Rectangle GetBoundsInt()
        {
            return bounds;
        }
    }

    public class RenderArgs
    {
        public RenderArgs(Surface surface)
        {
            Surface = surface;
        }

        public Surface Surface { get; }

        public Rectangle Bounds
        {
            get { return Surface.Bounds; }
        }

        public int Width
        {
            get { return Surface.Width; }
        }

        public int Height
        {
            get { return Surface.Height; }
        }
    }

    public static class Int32Util
    {
        public static byte ClampToByte(int x)
        {
            return (byte)Math.Max(0, Math.Min(255, x));
        }
    }

    public static class SubmenuNames
    {
        public const string Distort = "Distort";
    }
}
