using PageCurlEffect;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.PropertySystem;
using System;
using System.Drawing;
using Xunit;
using Names = PageCurlEffect.PageCurlFx.PropertyNames;

namespace PageCurlTests
{
    public class PageCurlFxTests
    {
        static readonly ColorBgra Primary = ColorBgra.FromBgra(0, 0, 200, 255);
        static readonly ColorBgra Secondary = ColorBgra.FromBgra(200, 0, 0, 255);

        /// <summary>
        /// A picture whose pixels all differ from each other and from the host's colours.
        /// </summary>
        static Surface Picture(int width, int height)
        {
            Surface surface = new Surface(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    surface[x, y] = ColorBgra.FromBgra((byte)x, (byte)y, 100, 255);
            return surface;
        }

        static PageCurlFx Effect(ColorBgra primary, Rectangle? selection)
        {
            return new PageCurlFx { EnvironmentParameters = new EffectEnvironmentParameters(primary, Secondary, selection) };
        }

        /// <summary>
        /// Runs the curl as the host does, on a blank destination, with the settings given as name, value pairs.
        /// </summary>
        static Surface Curl(Surface src, params object[] settings)
        {
            return Curl(Effect(Primary, null), src, settings);
        }

        static Surface Curl(PageCurlFx fx, Surface src, params object[] settings)
        {
            PropertyCollection props = fx.CreatePropertyCollection();
            for (int i = 0; i < settings.Length; i += 2)
                props[settings[i]].Value = settings[i + 1];
            Surface dst = new Surface(src.Width, src.Height);
            fx.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
            fx.Render(new[] { src.Bounds }, 0, 1);
            return dst;
        }

        [Fact]
        public void CurlPaintsTheLowerRightCornerWithTheBackColour()
        {
            Surface src = Picture(30, 20);
            Surface dst = Curl(src);
            Assert.Equal(Secondary, dst[29, 19]);
            Assert.Equal(src[0, 0], dst[0, 0]);
        }
    }
}
