/*
 * xUnit tests that drive PageCurlFx through the same calls a host makes. The calls set the
 * environment parameters, create the properties, set chosen values, call SetRenderInfo and render
 * the whole source. Unlike the example, Curl renders into a blank destination, so any pixel the
 * effect leaves alone stays all zero. The tests cover the menu entry and support info, default
 * settings, dialog labels in three languages, and the help text. They also cover each corner on
 * each axis, back colours and the kept image, curl darkness and shadow, the selection, and
 * cancelling.
 */
using PageCurlEffect;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using System;
using System.Drawing;
using System.Reflection;
using Xunit;
using Names = PageCurlEffect.PageCurlFx.PropertyNames;

namespace PageCurlTests
{
    public class PageCurlFxTests
    {
        /// <summary>
        /// The two host colours have R values of 200 and 0, while every picture pixel has R = 100,
        /// so an equality check tells painted pixels from copied ones.
        /// </summary>
        static readonly ColorBgra Primary = ColorBgra.FromBgra(0, 0, 200, 255);
        static readonly ColorBgra Secondary = ColorBgra.FromBgra(200, 0, 0, 255);

        /// <summary>
        /// A picture whose pixels all differ from each other and from the host's colours.
        /// </summary>
        static Surface Picture(int width, int height)
        {
            // Pixel (x, y) has B = x, G = y and R = 100, so the pixels stay distinct for sizes up
            // to 256 before the byte cast wraps.
            Surface surface = new Surface(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    surface[x, y] = ColorBgra.FromBgra((byte)x, (byte)y, 100, 255);
            return surface;
        }

        static PageCurlFx Effect(ColorBgra primary, Rectangle? selection)
        {
            // Only the primary colour and the selection vary between tests; the secondary colour
            // is always Secondary.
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
            // The settings alternate name and value. Each value goes through the property's
            // validation, so an out-of-range setting fails the test with an exception.
            for (int i = 0; i < settings.Length; i += 2)
                props[settings[i]].Value = settings[i + 1];
            // The destination starts as default(ColorBgra) everywhere, so pixels the effect never
            // writes can be detected.
            Surface dst = new Surface(src.Width, src.Height);
            fx.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
            // The region is always the whole picture, even when a selection is set, so the
            // selection test checks that the effect keeps to the selection by itself.
            fx.Render(new[] { src.Bounds }, 0, 1);
            return dst;
        }

        [Fact]
        public void CurlPaintsTheLowerRightCornerWithTheBackColour()
        {
            Surface src = Picture(30, 20);
            Surface dst = Curl(src);
            // With the default lower right corner, the last pixel (29, 19) takes the default back
            // colour, Secondary. The far corner (0, 0) must be copied unchanged.
            Assert.Equal(Secondary, dst[29, 19]);
            Assert.Equal(src[0, 0], dst[0, 0]);
        }

        [Fact]
        public void MenuEntryHasNameSubmenuIconAndSupportInfo()
        {
            PageCurlFx fx = Effect(Primary, null);
            Assert.Equal("Page Curl", fx.Name);
            Assert.Equal("Distort", fx.SubMenuName);
            // The menu icon must be 16×16.
            Assert.Equal(new Size(16, 16), fx.Image.Size);

            PluginSupportInfoAttribute attribute = typeof(PageCurlFx).GetCustomAttribute<PluginSupportInfoAttribute>();
            IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(attribute.Type);
            Assert.Equal("Page Curl", info.DisplayName);
            Assert.Equal("MelraRio", info.Author);
            Assert.Equal("Copyright ©2017 by MelraRio\nAll rights reserved.", info.Copyright);
            Assert.Equal(typeof(PageCurlFx).Assembly.GetName().Version, info.Version);
        }

        [Fact]
        public void DefaultsTakeThePrimaryColourAsOpaque()
        {
            // The primary colour has B = 0x30, G = 0x20, R = 0x10 and alpha 100. It must give
            // 0x102030: the alpha is dropped, where ToOpaqueInt32 would refuse that colour.
            PropertyCollection props = Effect(ColorBgra.FromBgra(0x30, 0x20, 0x10, 100), null).CreatePropertyCollection();
            Assert.Equal(0x102030, props[Names.colorW].Value);
            Assert.Equal(PageCurlFx.corners.lower_right, props[Names.corner].Value);
            Assert.Equal(PageCurlFx.axis.Vertical, props[Names.axe].Value);
            Assert.Equal(1.5, props[Names.curlPow].Value);
            Assert.Equal(PageCurlFx.colorchoice.ColorWheel, props[Names.curl_col].Value);
            Assert.Equal(PageCurlFx.colorchoice.Secondary, props[Names.back_col].Value);
            Assert.Equal(false, props[Names.backimage].Value);
            Assert.Equal(2, props[Names.qlty].Value);
            // All three transparency settings start fully opaque, at 255.
            Assert.Equal(new object[] { 255, 255, 255 }, new[] { props[Names.curl_tr].Value, props[Names.shad_tr].Value, props[Names.back_tr].Value });
        }

        [Theory]
        [InlineData("English", "Corner to curl", "lower left", "Keep image on back")]
        [InlineData("French", "Coin à corner", "en bas à gauche", "Conserver l'arrière plan")]
        [InlineData("Russian", "Угол изгиба", "нижний левый", "Сохранять фон")]
        public void DialogLabelsFollowTheLanguage(string language, string cornerLabel, string lowerLeft, string keepImage)
        {
            // UILanguage is static and shared, so it is saved here and restored in finally;
            // otherwise later tests would see the changed language.
            string saved = PageCurlFx.UILanguage;
            PageCurlFx.UILanguage = language;
            try
            {
                PageCurlFx fx = Effect(Primary, null);
                ControlInfo ui = fx.CreateConfigUI(fx.CreatePropertyCollection());
                PropertyControlInfo corner = ui.FindControlForPropertyName(Names.corner);
                Assert.Equal(cornerLabel, corner.ControlProperties[ControlInfoPropertyNames.DisplayName]);
                Assert.Equal(lowerLeft, corner.GetValueDisplayName(PageCurlFx.corners.lower_left));
                Assert.Equal(PropertyControlType.RadioButton, corner.ControlType);
                PropertyControlInfo backImage = ui.FindControlForPropertyName(Names.backimage);
                Assert.Equal(keepImage, backImage.ControlProperties[ControlInfoPropertyNames.Description]);
                // The keep-image checkbox carries its text in Description and an empty
                // DisplayName, which is the case the example's label fallback handles.
                Assert.Equal(string.Empty, backImage.ControlProperties[ControlInfoPropertyNames.DisplayName]);
                Assert.Equal(PropertyControlType.ColorWheel, ui.FindControlForPropertyName(Names.colorW).ControlType);
            }
            finally
            {
                PageCurlFx.UILanguage = saved;
            }
        }

        [Fact]
        public void HelpTextHasNameVersionDescriptionAndCopyright()
        {
            PropertyCollection window = Effect(Primary, null).CreateWindowProperties();
            Version v = typeof(PageCurlFx).Assembly.GetName().Version;
            Assert.Equal(WindowHelpContentType.PlainText, window[ControlInfoPropertyNames.WindowHelpContentType].Value);
            Assert.Equal("Page Curl", window[ControlInfoPropertyNames.SubtitleText].Value);
            Assert.Equal("Page Curl V" + v + "\n\nCreate a curl on the corner you choose.\n\nCopyright ©2017 by MelraRio\nAll rights reserved.",
                window[ControlInfoPropertyNames.WindowHelpContent].Value);
        }

        [Theory]
        [InlineData(PageCurlFx.corners.upper_left, PageCurlFx.axis.Vertical, 0, 0)]
        [InlineData(PageCurlFx.corners.upper_right, PageCurlFx.axis.Vertical, 39, 0)]
        [InlineData(PageCurlFx.corners.lower_left, PageCurlFx.axis.Vertical, 0, 23)]
        [InlineData(PageCurlFx.corners.lower_right, PageCurlFx.axis.Vertical, 39, 23)]
        [InlineData(PageCurlFx.corners.upper_left, PageCurlFx.axis.Horizontal, 0, 0)]
        [InlineData(PageCurlFx.corners.upper_right, PageCurlFx.axis.Horizontal, 39, 0)]
        [InlineData(PageCurlFx.corners.lower_left, PageCurlFx.axis.Horizontal, 0, 23)]
        [InlineData(PageCurlFx.corners.lower_right, PageCurlFx.axis.Horizontal, 39, 23)]
        public void EachCornerOnEachAxisIsCurled(PageCurlFx.corners corner, PageCurlFx.axis axe, int x, int y)
        {
            // On 40×24, the named corner pixel must take Secondary while the opposite corner stays
            // a copy. For example, upper_right checks that (39, 0) is painted and (0, 23) is kept.
            Surface src = Picture(40, 24);
            Surface dst = Curl(src, Names.corner, corner, Names.axe, axe);
            Assert.Equal(Secondary, dst[x, y]);
            Assert.Equal(src[39 - x, 23 - y], dst[39 - x, 23 - y]);
        }

        [Theory]
        [InlineData(0, PageCurlFx.colorchoice.Secondary, false)]
        [InlineData(3, PageCurlFx.colorchoice.Primary, false)]
        [InlineData(0, PageCurlFx.colorchoice.ColorWheel, false)]
        [InlineData(3, PageCurlFx.colorchoice.ColorWheel, false)]
        [InlineData(0, PageCurlFx.colorchoice.Secondary, true)]
        [InlineData(3, PageCurlFx.colorchoice.Secondary, true)]
        public void BackTakesTheChosenColourOrKeepsTheImage(int quality, PageCurlFx.colorchoice backColour, bool keepImage)
        {
            Surface src = Picture(30, 20);
            // Setting colorW to 0x00ff00 gives green, which is used only when the back colour is
            // ColorWheel. Setting back_tr to 128 fixes the expected alpha for every case.
            Surface dst = Curl(src, Names.qlty, quality, Names.back_col, backColour, Names.backimage, keepImage,
                Names.colorW, 0x00ff00, Names.back_tr, 128);
            // If keepImage is set, the back shows the source pixel whatever back colour is chosen.
            // Otherwise the chosen host colour or green is expected.
            ColorBgra expected = keepImage ? src[29, 19]
                : backColour == PageCurlFx.colorchoice.Primary ? Primary
                : backColour == PageCurlFx.colorchoice.Secondary ? Secondary : ColorBgra.FromBgra(0, 255, 0, 255);
            // ColorBgra is a struct, so this changes only the local copy and never the source
            // pixel.
            expected.A = 128;
            Assert.Equal(expected, dst[29, 19]);
        }

        [Fact]
        public void CurlIsFlatInItsColourAtDarknessZeroAndShadowZeroIsBlack()
        {
            // With darkness 0, the curl pixel (20, 6) must be exactly the primary colour. With
            // shadow transparency 0, the shadow pixel (10, 14) must be opaque black.
            Surface dst = Curl(Picture(30, 20), Names.curl_col, PageCurlFx.colorchoice.Primary, Names.curlPow, 0.0, Names.shad_tr, 0);
            Assert.Equal(Primary, dst[20, 6]);
            Assert.Equal(ColorBgra.FromBgra(0, 0, 0, 255), dst[10, 14]);
        }

        [Fact]
        public void ShadowKeepsTheColourOnTheDiagonal()
        {
            // On this size the cosine of (8, 144) rounds to just above 1.
            Surface src = Picture(240, 150);
            // The shadow must leave this pixel exactly as it is in the source.
            Assert.Equal(src[8, 144], Curl(src)[8, 144]);
        }

        [Fact]
        public void PixelsOutsideTheSelectionAreUnchanged()
        {
            // The selection spans x 10 to 29 and y 6 to 17. The curl is placed by the selection:
            // its lower right (29, 17) takes Secondary and its upper left (10, 6) is copied.
            Rectangle selection = new Rectangle(10, 6, 20, 12);
            Surface src = Picture(40, 24);
            Surface dst = Curl(Effect(Primary, selection), src);
            for (int y = 0; y < 24; y++)
                for (int x = 0; x < 40; x++)
                    if (!selection.Contains(x, y))
                        Assert.Equal(default(ColorBgra), dst[x, y]);
            Assert.Equal(Secondary, dst[29, 17]);
            Assert.Equal(src[10, 6], dst[10, 6]);
        }

        [Fact]
        public void CancelLeavesRowsNotReachedAsTheSourceCopy()
        {
            PageCurlFx fx = Effect(Primary, null);
            // Cancelling before rendering must leave the corner pixel (29, 19), which a full run
            // paints Secondary, equal to the source.
            fx.SignalCancelRequest();
            Surface src = Picture(30, 20);
            Surface dst = Curl(fx, src);
            Assert.Equal(src[29, 19], dst[29, 19]);
        }
    }
}
