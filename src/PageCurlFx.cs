/*
 * Draws a page curl on one corner of the selection's bounding box in Paint.NET, with French and
 * Russian UI texts. All pixel work happens in OnSetRenderInfo. It reads the settings into fields,
 * copies the box from source to destination, builds anti-alias sample offsets, and computes the
 * curl geometry in a normalized frame: a sel_width by sel_height box with y rising upward. It then
 * runs paint_background, shade_under and shade_curl in that order, and the last pass blends over
 * what the first two wrote. put_pixel and get_pixel map each frame point to the real image by
 * mirroring for the chosen corner and transposing for the horizontal axis.
 */
using PaintDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using System.Reflection;
using PageCurl;


namespace PageCurlEffect
{
    [PluginSupportInfo(typeof(PluginSupportInfo), DisplayName = "Page Curl")]
    public sealed class PageCurlFx : PropertyBasedEffect
    {
        /// <summary>
        /// Read once, when the type is first used, so a later UI culture change does not reach
        /// StaticName, StaticCopyright or the dialog labels. The exact comparisons with "French"
        /// and "Russian" match only a culture whose English name is exactly that word; every other
        /// culture gets English text.
        /// </summary>
        public static string UILanguage = System.Globalization.CultureInfo.CurrentUICulture.EnglishName;

        /// <summary>
        /// Display name passed to the base constructor and shown as the dialog subtitle; its text
        /// is chosen from UILanguage.
        /// </summary>
        public static string StaticName
        {
            get
            {
                if (UILanguage == "French")
                    return "Corner un coin de page";
                else if (UILanguage == "Russian")
                    return "Изгиб страницы";
                else
                    return "Page Curl";
            }
        }

        public static string StaticDescription
        {
            get
            {
                // Unlike the other texts, this switches on the culture Name, read at each call.
                // Only "fr" yields French; "ru" returns the same English sentence as the default.
                switch (System.Globalization.CultureInfo.CurrentUICulture.Name)
                {
                    case "fr":
                        return "Créer un style de corne dans un coin de page papier.";
                    case "ru":         
                        return "Create a curl on the corner you choose."; 
                    default:
                        return "Create a curl on the corner you choose.";                   
                }
            }
        }

        public static string StaticCopyright
        {
            get
            {
                if (UILanguage == "French")
                    return "Copyright ©2017 par MelraRio\nTous droits réservés.";
                else if (UILanguage == "Russian")
                    return "Copyright ©MelraRio, 2017\nВсе права защищены.";
                else
                    return "Copyright ©2017 by MelraRio\nAll rights reserved.";
            }
        }
        /// <summary>
        /// Icon handed to the base constructor, taken from the assembly's resources.
        /// </summary>
        public static Bitmap StaticImage
        {
            get
            {
                return PageCurl.Resource.PageCurl;
            }
        }

        public static string StaticSubMenuName
        {
            get
            {
                return SubmenuNames.Distort;
            }
        }

        /// <summary>
        /// True when a &lt;= b &lt;= c, with both ends inclusive. put_pixel and get_pixel use it,
        /// as in WITHIN(0, x, width - 1), to keep a mapped point on the surface.
        /// </summary>
        public bool WITHIN(long a, long b, long c)
        {
            if (a > b || b > c) return false; else return true;
        }

        /// <summary>
        /// Configurable makes the host open the dialog built from OnCreatePropertyCollection and
        /// OnCreateConfigUI.
        /// </summary>
        public PageCurlFx()
            : base(StaticName, StaticImage, StaticSubMenuName, EffectFlags.Configurable)
        {

        }

        /// <summary>
        /// Defines each setting with its default and range. OnSetRenderInfo reads them back by the
        /// same PropertyNames keys and property types, so a change here must be matched there.
        /// </summary>
        protected override PropertyCollection OnCreatePropertyCollection()
        {
            List<Property> props = new List<Property>();

            props.Add(StaticListChoiceProperty.CreateForEnum(PropertyNames.corner, corners.lower_right));
            props.Add(StaticListChoiceProperty.CreateForEnum(PropertyNames.axe, axis.Vertical));
            ColorBgra primaryColor = base.EnvironmentParameters.PrimaryColor;
            // Rebuilding the color with alpha 255 lets ToOpaqueInt32 yield a 24-bit value that
            // fits the property's 0x000000..0xffffff range; OnSetRenderInfo turns it back with
            // FromOpaqueInt32.
            ColorBgra col = ColorBgra.FromBgra(primaryColor.B, primaryColor.G, primaryColor.R, 255);
            props.Add(new Int32Property(PropertyNames.colorW, ColorBgra.ToOpaqueInt32(col), 0x000000, 0xffffff));
            // Exponent on the curl brightness in shade_curl. At 0 the brightness becomes 1
            // everywhere, so the flap takes the full curl color.
            props.Add(new DoubleProperty(PropertyNames.curlPow, 1.50, 0.0, 10.0));
            props.Add(new Int32Property(PropertyNames.curl_tr, 255, 0, 255));
            props.Add(StaticListChoiceProperty.CreateForEnum(PropertyNames.curl_col, colorchoice.ColorWheel));
            props.Add(new Int32Property(PropertyNames.shad_tr, 255, 0, 255));
            // Anti-alias level for paint_background. At 0 each pixel is tested once at its corner;
            // level n takes n*n+1 sub-samples.
            props.Add(new Int32Property(PropertyNames.qlty, 2, 0, 5));
            props.Add(new BooleanProperty(PropertyNames.backimage, false));
            props.Add(new Int32Property(PropertyNames.back_tr, 255, 0, 255));
            props.Add(StaticListChoiceProperty.CreateForEnum(PropertyNames.back_col, colorchoice.Secondary));

            return new PropertyCollection(props);
        }

        /// <summary>
        /// Labels the controls in French, Russian or English according to UILanguage. The French
        /// and English branches name only the corner values; the Russian branch also names the axis
        /// and color-choice values.
        /// </summary>
        protected override ControlInfo OnCreateConfigUI(PropertyCollection props)
        {
            ControlInfo configUI = CreateDefaultConfigUI(props);

            if (UILanguage == "French")
            {
                configUI.SetPropertyControlValue(PropertyNames.colorW, ControlInfoPropertyNames.DisplayName, "Choix de la Couleur");
                configUI.SetPropertyControlValue(PropertyNames.backimage, ControlInfoPropertyNames.Description, "Conserver l'arrière plan");
                configUI.SetPropertyControlValue(PropertyNames.back_tr, ControlInfoPropertyNames.DisplayName, "Transparence de l'arrière plan");
                configUI.SetPropertyControlValue(PropertyNames.back_col, ControlInfoPropertyNames.DisplayName, "Couleur de l'arrière plan");
                configUI.SetPropertyControlValue(PropertyNames.curl_tr, ControlInfoPropertyNames.DisplayName, "Transparence du dos");
                configUI.SetPropertyControlValue(PropertyNames.curl_col, ControlInfoPropertyNames.DisplayName, "Couleur du dos");
                configUI.SetPropertyControlValue(PropertyNames.curlPow, ControlInfoPropertyNames.DisplayName, "Obscurité du dos");
                configUI.SetPropertyControlValue(PropertyNames.shad_tr, ControlInfoPropertyNames.DisplayName, "Niveau de l'ombre");
                configUI.SetPropertyControlValue(PropertyNames.qlty, ControlInfoPropertyNames.DisplayName, "Qualité");
                configUI.SetPropertyControlValue(PropertyNames.corner, ControlInfoPropertyNames.DisplayName, "Coin à corner");
                configUI.SetPropertyControlValue(PropertyNames.axe, ControlInfoPropertyNames.DisplayName, "Sens de la corne");
                PropertyControlInfo pci = configUI.FindControlForPropertyName(PropertyNames.corner);
                pci.SetValueDisplayName(corners.lower_left, "en bas à gauche");
                pci.SetValueDisplayName(corners.lower_right, "en bas à droite");
                pci.SetValueDisplayName(corners.upper_left, "en haut à gauche");
                pci.SetValueDisplayName(corners.upper_right, "en haut à droite");
            }
            else if (UILanguage == "Russian")
            {
                configUI.SetPropertyControlValue(PropertyNames.colorW, ControlInfoPropertyNames.DisplayName, "Выбор цвета");
                configUI.SetPropertyControlValue(PropertyNames.backimage, ControlInfoPropertyNames.Description, "Сохранять фон");
                configUI.SetPropertyControlValue(PropertyNames.back_tr, ControlInfoPropertyNames.DisplayName, "Прозрачность фона");
                configUI.SetPropertyControlValue(PropertyNames.back_col, ControlInfoPropertyNames.DisplayName, "Цвет фона");
                configUI.SetPropertyControlValue(PropertyNames.shad_tr, ControlInfoPropertyNames.DisplayName, "Уровень тени");
                configUI.SetPropertyControlValue(PropertyNames.qlty, ControlInfoPropertyNames.DisplayName, "Качество");
                configUI.SetPropertyControlValue(PropertyNames.curl_tr, ControlInfoPropertyNames.DisplayName, "Прозрачность изгиба");
                configUI.SetPropertyControlValue(PropertyNames.curl_col, ControlInfoPropertyNames.DisplayName, "Цвет изгиба");
                configUI.SetPropertyControlValue(PropertyNames.curlPow, ControlInfoPropertyNames.DisplayName, "Затемнение изгиба");
                configUI.SetPropertyControlValue(PropertyNames.corner, ControlInfoPropertyNames.DisplayName, "Угол изгиба");
                configUI.SetPropertyControlValue(PropertyNames.axe, ControlInfoPropertyNames.DisplayName, "Направление изгиба");               
                PropertyControlInfo pci = configUI.FindControlForPropertyName(PropertyNames.corner);
                pci.SetValueDisplayName(corners.lower_left, "нижний левый");
                pci.SetValueDisplayName(corners.lower_right, "нижний правый");
                pci.SetValueDisplayName(corners.upper_left, "верхний левый");
                pci.SetValueDisplayName(corners.upper_right, "верхний правый");
                PropertyControlInfo pci2 = configUI.FindControlForPropertyName(PropertyNames.axe);
                pci2.SetValueDisplayName(axis.Vertical, "по вертикали");
                pci2.SetValueDisplayName(axis.Horizontal, "по горизонтали");
                PropertyControlInfo pci3 = configUI.FindControlForPropertyName(PropertyNames.curl_col);
                pci3.SetValueDisplayName(colorchoice.Primary, "Основной");
                pci3.SetValueDisplayName(colorchoice.Secondary, "Дополнительный");
                pci3.SetValueDisplayName(colorchoice.ColorWheel, "Цветовой диск");
                PropertyControlInfo pci4 = configUI.FindControlForPropertyName(PropertyNames.back_col);
                pci4.SetValueDisplayName(colorchoice.Primary, "Основной");
                pci4.SetValueDisplayName(colorchoice.Secondary, "Дополнительный");
                pci4.SetValueDisplayName(colorchoice.ColorWheel, "Цветовой диск");
            }
            else
            {
                configUI.SetPropertyControlValue(PropertyNames.colorW, ControlInfoPropertyNames.DisplayName, "Choose a color");
                configUI.SetPropertyControlValue(PropertyNames.backimage, ControlInfoPropertyNames.Description, "Keep image on back");
                configUI.SetPropertyControlValue(PropertyNames.back_tr, ControlInfoPropertyNames.DisplayName, "Back transparency");
                configUI.SetPropertyControlValue(PropertyNames.back_col, ControlInfoPropertyNames.DisplayName, "Color of the back");
                configUI.SetPropertyControlValue(PropertyNames.curl_tr, ControlInfoPropertyNames.DisplayName, "Transparency of the curl");
                configUI.SetPropertyControlValue(PropertyNames.curl_col, ControlInfoPropertyNames.DisplayName, "Color of the curl");
                configUI.SetPropertyControlValue(PropertyNames.curlPow, ControlInfoPropertyNames.DisplayName, "Darkness of the curl");
                configUI.SetPropertyControlValue(PropertyNames.shad_tr, ControlInfoPropertyNames.DisplayName, "Level of the shadow");
                configUI.SetPropertyControlValue(PropertyNames.qlty, ControlInfoPropertyNames.DisplayName, "Quality");
                configUI.SetPropertyControlValue(PropertyNames.corner, ControlInfoPropertyNames.DisplayName, "Corner to curl");
                configUI.SetPropertyControlValue(PropertyNames.axe, ControlInfoPropertyNames.DisplayName, "Way of the curl");
                PropertyControlInfo pci = configUI.FindControlForPropertyName(PropertyNames.corner);
                pci.SetValueDisplayName(corners.lower_left, "lower left");
                pci.SetValueDisplayName(corners.lower_right, "lower right");
                pci.SetValueDisplayName(corners.upper_left, "upper left");
                pci.SetValueDisplayName(corners.upper_right, "upper right");
            }

            // Hide DisplayName for boolean
            configUI.SetPropertyControlValue(PropertyNames.backimage, ControlInfoPropertyNames.DisplayName, string.Empty);

            // Type of controls
            configUI.SetPropertyControlType(PropertyNames.axe, PropertyControlType.RadioButton);
            // Radio buttons show every corner choice at once, as they do for the axis on the line
            // above.
            configUI.SetPropertyControlType(PropertyNames.corner, PropertyControlType.RadioButton);
            // The integer colorW gets a color wheel that edits the 24-bit value built in
            // OnCreatePropertyCollection.
            configUI.SetPropertyControlType(PropertyNames.colorW, PropertyControlType.ColorWheel);

            return configUI;
        }

        protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
        {
            // Help content is plain text
            props[ControlInfoPropertyNames.WindowHelpContentType].Value =
                WindowHelpContentType.PlainText;

            // Change the effect's window title
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string verStr = " V" + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision + "\n\n" + StaticDescription + "\n";

            props[ControlInfoPropertyNames.SubtitleText].Value = StaticName;

            // Help contents: name, version, description and copyright
            props[ControlInfoPropertyNames.WindowHelpContent].Value =
                StaticName + verStr + "\n" + StaticCopyright;

            base.OnCustomizeConfigUIWindowProperties(props);
        }

        /// <summary>
        /// Settings copied from the token in OnSetRenderInfo and read by the drawing passes; they
        /// hold the values of the latest render.
        /// </summary>
        colorchoice Back_Col;
        colorchoice Curl_Col;
        corners Corner;
        axis Axe;
        int QltyAA;
        bool BackImage;
        ColorBgra ColorW;

        /// <summary>
        /// Renders everything here instead of in OnRender, so each settings change reruns all
        /// passes over the whole box. The order matters. Settings are read first, the box is
        /// copied, and the geometry is computed before the passes use it. shade_curl comes last
        /// because it reads the destination the other passes wrote.
        /// </summary>
        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            // Get parameters
            ColorW = ColorBgra.FromOpaqueInt32(newToken.GetProperty<Int32Property>(PropertyNames.colorW).Value);
            Back_Col = (colorchoice)newToken.GetProperty<StaticListChoiceProperty>(PropertyNames.back_col).Value;
            // Each transparency property is limited to 0..255, so these byte casts do not wrap.
            Back_Tr = (byte)newToken.GetProperty<Int32Property>(PropertyNames.back_tr).Value;
            CurlPow = newToken.GetProperty<DoubleProperty>(PropertyNames.curlPow).Value;
            QltyAA = newToken.GetProperty<Int32Property>(PropertyNames.qlty).Value;
            BackImage = newToken.GetProperty<BooleanProperty>(PropertyNames.backimage).Value;
            Shad_Tr = (byte)newToken.GetProperty<Int32Property>(PropertyNames.shad_tr).Value;
            Curl_Col = (colorchoice)newToken.GetProperty<StaticListChoiceProperty>(PropertyNames.curl_col).Value;
            Curl_Tr = (byte)newToken.GetProperty<Int32Property>(PropertyNames.curl_tr).Value;
            Corner = (corners)newToken.GetProperty<StaticListChoiceProperty>(PropertyNames.corner).Value;
            Axe = (axis)newToken.GetProperty<StaticListChoiceProperty>(PropertyNames.axe).Value;

            base.OnSetRenderInfo(newToken, dstArgs, srcArgs);

            // Get selection bounding box
            Rectangle selection2 = base.EnvironmentParameters.GetSelection(base.SrcArgs.Surface.Bounds).GetBoundsInt();

            // Copy selection and outside selection input into output
            for (int y2 = selection2.Top; y2 < selection2.Bottom; y2++)
            {
                for (int x = selection2.Left; x < selection2.Right; x++)
                {
                    // Only the selection's bounding rectangle is copied; destination pixels
                    // outside it are not written here.
                    base.DstArgs.Surface[x, y2] = base.SrcArgs.Surface[x, y2];
                }
            }
            // The wheel color's alpha becomes the background transparency before paint_background
            // averages it in; shade_curl uses only its RGB.
            ColorW.A = Back_Tr;

            // Initial antialias pass data
            aaLevel = QltyAA;
            // Level n gives n*n+1 points. Level 0 gives one point, but paint_background does not
            // sample at that level.
            aaSamples = (aaLevel * aaLevel) + 1;
            aaPoints = new PointF[aaSamples];

            // Example for aaLevel 2 (5 samples): i = 0..4 gives x = 0, 0.4, 0.8, 1.2, 1.6, reduced
            // to 0, 0.4, 0.8, 0.2, 0.6, and y = 0, 0.2, 0.4, 0.6, 0.8. The points spread inside
            // the unit pixel.
            for (int i = 0; i < aaSamples; i++)
            {
                double x = (double)(i * aaLevel) / aaSamples;
                double y = (double)i / aaSamples;
                // Keeping only the fractional part puts every offset in [0,1) on both axes.
                x = x - (int)x;
                aaPoints[i] = new PointF((float)(x), (float)(y));
            }

            selectionRegion = base.EnvironmentParameters.GetSelection(base.SrcArgs.Bounds);
            // Same bounding box as selection2 above; its edges anchor the frame in put_pixel and
            // get_pixel.
            selection = base.EnvironmentParameters.GetSelection(base.SrcArgs.Bounds).GetBoundsInt();
            // Host primary and secondary colors, captured per render for the Primary and Secondary
            // color choices.
            PC = base.EnvironmentParameters.PrimaryColor;
            SC = base.EnvironmentParameters.SecondaryColor;

            // Define coordinates of refresh area
            sel_x1 = selection.Left;
            // sel_x2 and sel_y2 are exclusive edges, so true_sel_width = sel_x2 - sel_x1 counts
            // pixels.
            sel_x2 = selection.Right;
            sel_y1 = selection.Top;
            sel_y2 = selection.Bottom;

            // Define pic siz for algo
            true_sel_width  = sel_x2 - sel_x1;
            true_sel_height = sel_y2 - sel_y1;

                // For the horizontal axis the frame swaps width and height, and put_pixel and
                // get_pixel transpose back. Example: a box 300 wide and 120 tall gives sel_width
                // 120 and sel_height 300.
                if (Axe == axis.Vertical)
                {
                    sel_width  = true_sel_width;
                    sel_height = true_sel_height;               
                }
                else
                {
                    sel_width  = true_sel_height;
                    sel_height = true_sel_width;                               
                }

            // Define working area size
            width = base.SrcArgs.Width; 
            height = base.SrcArgs.Height;

            // Define page curl parameters
            double theta = Math.Atan((double)sel_height / sel_width);
            double theta2 = theta / 2;
            double notch_length, d;

            d = Math.Sin(theta2);
            // notch_length is the distance from the origin to the circle center. Example: a 100 by
            // 100 box gives theta = pi/4, a denominator of about 2.427 and notch_length of about
            // 41.21, so center is about (38.07, 15.77).
            notch_length = sel_width / ((Math.PI + theta) * d + Math.Cos(theta2));
            center = v_set(notch_length * Math.Cos(theta2), notch_length * Math.Sin(theta2));
            // With radius equal to center.y, the circle touches y = 0 at (center.x, 0). Its
            // distance from the diagonal, notch_length * sin(theta2), also equals the radius, so
            // it touches the diagonal as well.
            radius = center.y;

            // Point on the circle whose radius is perpendicular to the diagonal direction (cos
            // theta, sin theta), which is where the circle touches the diagonal. In the 100 by 100
            // example this is about (26.92, 26.92).
            left_tangent = v_set(radius * -Math.Sin(theta), radius * Math.Cos(theta));
            left_tangent = v_add(left_tangent, center);
            vector_t temp = v_sub(left_tangent, center);
            vector_t temp2 = v_set(sel_width - center.x, sel_height - center.y);
            double theta3;
            // Cosine of the angle at the center between the radius to left_tangent and the line to
            // the far corner.
            double cosine = v_dot(temp, temp2) / (v_mag(temp) * v_mag(temp2));
            theta3 = -(2 * Math.Acos(cosine));//theta3 is the angle that the right tangent line is at
            // Rotating the left radius clockwise by twice that angle mirrors it across the line to
            // the far corner. right_tangent is therefore the second point where a line from the
            // far corner touches the circle.
            right_tangent = v_set(temp.x * Math.Cos(theta3) + temp.y * -Math.Sin(theta3), temp.x * Math.Sin(theta3) + temp.y * Math.Cos(theta3));

            right_tangent = v_add(right_tangent, center);
            // diagl, diagr and diagm slopes are dx/dy of lines through the far corner: to the
            // origin, to right_tangent and to (center.x, 0). diagb is dy/dx of the line through
            // both tangent points. The region tests below use them in that form.
            diagl_slope = (double)sel_width / sel_height;
            diagr_slope = (sel_width - right_tangent.x) / (sel_height - right_tangent.y);
            diagb_slope = (right_tangent.y - left_tangent.y) / (right_tangent.x - left_tangent.x);
            diagm_slope = (sel_width - center.x) / (sel_height);

            // Paint background
            paint_background();

            // Shading below page curl
            shade_under();

            // Shading of page curl
            shade_curl();

        }

        /// <summary>
        /// Left empty because OnSetRenderInfo has already written every pixel.
        /// </summary>
        protected override void OnRender(Rectangle[] rois, int startIndex, int length)
        {

        }

        /// <summary>
        /// Filled in OnSetRenderInfo; aaPoints holds aaSamples offsets in [0,1) that are added to a
        /// pixel's frame coordinates.
        /// </summary>
        int aaLevel;
        int aaSamples;
        PointF[] aaPoints;

        public vector_t v_set(double x, double y)
        {
            vector_t temp;
            temp.x = x;
            temp.y = y;

            return temp;
        }

        /// <summary>
        /// Plain 2-D frame vector. It is passed and returned by value, so the v_ helpers never
        /// change their arguments.
        /// </summary>
        public struct vector_t
        {
            internal double x;
            internal double y;
        };

        public vector_t v_add(vector_t a, vector_t b)
        {
            vector_t temp;
            temp.x = a.x + b.x;
            temp.y = a.y + b.y;
            return temp;
        }

        public vector_t v_sub(vector_t a, vector_t b)
        {
            vector_t temp;
            temp.x = a.x - b.x;
            temp.y = a.y - b.y;
            return temp;
        }

        public double v_mag(vector_t v)
        {
            return Math.Sqrt(v.x * v.x + v.y * v.y);
        }

        public double v_dot(vector_t a, vector_t b)
        {
            return (a.x * b.x + a.y * b.y);
        }

        /// <summary>
        /// Typed long to match WITHIN's parameters.
        /// </summary>
        long width;
        long height;
        /// <summary>
        /// sel_x1..sel_y2 are the box edges in image coordinates. sel_width and sel_height are the
        /// frame size, swapped for the horizontal axis, while true_sel_width and true_sel_height
        /// keep the real box size.
        /// </summary>
        int sel_x1, sel_y1, sel_x2, sel_y2, true_sel_width, true_sel_height, sel_width, sel_height;
        vector_t center;
        double radius;
        vector_t left_tangent, right_tangent;
        double diagl_slope, diagr_slope, diagb_slope, diagm_slope;

        /// <summary>
        /// Compares against the diagonal x = sel_width + (y - sel_height) * diagl_slope. Example:
        /// in a 100 by 50 frame with slope 2, the line at y = 20 is at x = 40, so (10, 20) is left
        /// of it.
        /// </summary>
        public bool left_of_diagl(double x, double y)
        {
            return x < sel_width + (y - sel_height) * diagl_slope;
        }

        public bool right_of_diagr(double x, double y)
        {
            return x > sel_width + (y - sel_height) * diagr_slope;
        }

        public bool below_diagb(double x, double y)
        {
            // The only test that solves for y, because diagb_slope is dy/dx.
            return y < right_tangent.y + (x - right_tangent.x) * diagb_slope;
        }

        public bool right_of_diagm(double x, double y)
        {
            return x > sel_width + (y - sel_height) * diagm_slope;
        }

        /// <summary>
        /// Points exactly on the rim count as inside.
        /// </summary>
        public bool inside_circle(double x, double y)
        {
            double x2 = x - center.x;
            double y2 = y - center.y;
            return Math.Sqrt(x2 * x2 + y2 * y2) <= radius;
        }

        /// <summary>
        /// Writes frame point (x, y) to the destination. Left corners mirror x and upper corners
        /// mirror y within the frame, and the horizontal axis then transposes into the real box.
        /// Finally x is offset by sel_x1 and y is flipped so frame y = 0 is image row sel_y2 - 1.
        /// Example, lower_right vertical: (0, 0) lands at (sel_x1, sel_y2 - 1). Points off the
        /// surface are dropped.
        /// </summary>
        public void put_pixel(int x, int y, ColorBgra p)
        {
            if (Corner == corners.upper_left || Corner == corners.lower_left)
                x = (sel_width - 1) - x;
            if (Corner == corners.upper_left || Corner == corners.upper_right)
                y = (sel_height - 1) - y;
            // Example: a box 200 wide and 100 tall with Axe Horizontal gives sel_width 100 and sel_height
            // 200; algorithm (10, 0) becomes y' = 199, then x = 199 and y = 99 - 10 = 89, back
            // inside the real box.
            if (Axe == axis.Horizontal)
            {
                y = (sel_height - 1) - y; int n = x;
                x = y;
                y = ((true_sel_height - 1) - n);

                if (Corner == corners.upper_right || Corner == corners.lower_left)
                {
                    x = (true_sel_width - 1) - x;
                    y = (true_sel_height - 1) - y;
                }
            }

            x = sel_x1 + x;
            y = (sel_y2 - 1) - y;
            if ((WITHIN(0, x, width - 1)) && (WITHIN(0, y, height - 1)))
                base.DstArgs.Surface[x, y] = p;
        }

        /// <summary>
        /// Uses exactly put_pixel's mapping, so a frame point reads the pixel put_pixel would write
        /// there, and the two must change together. Points off the surface return transparent
        /// black.
        /// </summary>
        public ColorBgra get_pixel(Surface image, int x, int y)
        {
            if (Corner == corners.upper_left || Corner == corners.lower_left)
                x = (sel_width - 1) - x;
            if (Corner == corners.upper_left || Corner == corners.upper_right)
                y = (sel_height - 1) - y;
            if (Axe == axis.Horizontal)
            {
                y = (sel_height - 1) - y; int n = x;
                x = y;
                y = ((true_sel_height - 1) - n);

                if (Corner == corners.upper_right || Corner == corners.lower_left)
                {
                    x = (true_sel_width - 1) - x;
                    y = (true_sel_height - 1) - y;
                }
            }
            x = sel_x1 + x;
            y = (sel_y2 - 1) - y;
            if ((WITHIN(0, x, width - 1)) && (WITHIN(0, y, height - 1)))
                return image[x, y]; else return ColorBgra.FromBgra(0, 0, 0, 0);
        }

        ColorBgra PC;
        ColorBgra SC;

        /// <summary>
        /// Writes every frame pixel of the box. "Far" points keep the source pixel; the others get
        /// the Back_Col color, unless BackImage keeps the source for all of them. A cancel returns
        /// early, and OnSetRenderInfo still runs the next two passes.
        /// </summary>
        public void paint_background()
        {
            int i, j;

            ColorBgra col = PC;
            ColorBgra col_ratio = PC;

            for (j = sel_height - 1; j >= 0; j--)
            {

                // Cancellation is checked once per row.
                if (base.IsCancelRequested) return;

                for (i = 0; i < sel_width; i++)
                {

                    bool far;

                    int sumB = 0;
                    int sumG = 0;
                    int sumR = 0;
                    int sumA = 0;
                    int count = 0;

                    // Calc AntiAlias sampled color
                    if (aaLevel > 0)
                    {


                        foreach (PointF aa_point in aaPoints)
                        {
                            double nx = aa_point.X + i;
                            double ny = aa_point.Y + j;
                            // A sample is far when it is left of or on diagr and also left of
                            // diagm, not below diagb, or inside the circle; BackImage forces it
                            // true.
                            far = BackImage || (!right_of_diagr(nx, ny) && ((!right_of_diagm(nx, ny) || !below_diagb(nx, ny) || inside_circle(nx, ny)))); // This part is white (to stay)

                            if (far)
                            {
                                count++;

                                // Offsets are below 1, so truncation maps every sample of pixel
                                // (i, j) back to (i, j). Sampling only smooths the edge between
                                // kept pixels and the back color.
                                col_ratio = get_pixel(base.SrcArgs.Surface, (int)(nx), (int)(ny));

                                sumB += col_ratio.B;
                                sumG += col_ratio.G;
                                sumR += col_ratio.R;
                                sumA += col_ratio.A;
                            }
                            else
                            {
                                if (BackImage) // Keep the Original image on the back
                                {
                                    count++;
                                    col_ratio = get_pixel(base.SrcArgs.Surface, (int)(nx), (int)(ny));
                                    sumB += col_ratio.B;
                                    sumG += col_ratio.G;
                                    sumR += col_ratio.R;
                                    sumA += col_ratio.A;
                                }
                                else    // Color of the back
                                {
                                    count++;

                                    if (Back_Col == colorchoice.ColorWheel)
                                        col_ratio = ColorW;
                                    else if (Back_Col == colorchoice.Primary)
                                        col_ratio = PC;
                                    else if (Back_Col == colorchoice.Secondary)
                                        col_ratio = SC;

                                    sumB += col_ratio.B;
                                    sumG += col_ratio.G;
                                    sumR += col_ratio.R;
                                    sumA += col_ratio.A;
                                }

                            }
                        }

                        // Example at level 2: three kept samples with R 200 and two back samples
                        // with R 0 give 600 / 5 = 120.
                        col = ColorBgra.FromBgra((byte)(sumB / aaSamples), (byte)(sumG / aaSamples), (byte)(sumR / aaSamples), (byte)(sumA / aaSamples));

                    }
                    else
                    {
                        // Without sampling, the test uses the pixel's integer corner.
                        far = BackImage || (!right_of_diagr(i, j) && ((!right_of_diagm(i, j) || !below_diagb(i, j) || inside_circle(i, j)))); // This part is white (to stay)
                        if (far)
                            col = get_pixel(base.SrcArgs.Surface, i, j);
                        else if (BackImage) // Keep the Original image on the back
                            col = get_pixel(base.SrcArgs.Surface, i, j);
                        else // Background Transparency color 
                        {
                            if (Back_Col == colorchoice.ColorWheel)
                                col = ColorW;
                            else if (Back_Col == colorchoice.Primary)
                                col = PC;
                            else if (Back_Col == colorchoice.Secondary)
                                col = SC;
                        }
                    }

                    // Also replaces the averaged alpha, including on pixels that keep the source
                    // image.
                    col.A = Back_Tr; // Background Transparency
                    put_pixel(i, j, col);
                }
            }
        }

        /// <summary>
        /// Darkens source pixels that lie between diagl and diagr and pass the same
        /// diagm/diagb/circle test as paint_background's far check, overwriting that pass's output
        /// there. The darkness depends on the angle at the far corner between the pixel and the
        /// diagonal; largest_angle is the angle to right_tangent. Alpha comes from the source, so
        /// Back_Tr does not apply here.
        /// </summary>
        public void shade_under()
        {
            int i, j;
            double largest_angle;
            vector_t from_corner;
            vector_t corner = v_set(-(sel_width), -(sel_height));
            double mag1, mag2, ratio;
            vector_t from_right_t;
            mag1 = v_mag(corner);
            from_right_t = v_set(-(sel_width - right_tangent.x), -(sel_height - right_tangent.y));
            mag2 = v_mag(from_right_t);
            largest_angle = Math.Acos(v_dot(corner, from_right_t) / (mag1 * mag2));
            for (j = sel_height - 1; j >= 0; j--)
            {
                for (i = 0; i < sel_width; i++)
                {
                    if (!left_of_diagl(i, j) && !right_of_diagr(i, j) && (!right_of_diagm(i, j) || !below_diagb(i, j) || inside_circle(i, j)))
                    {
                        from_corner.x = -(sel_width - i);
                        from_corner.y = -(sel_height - j);
                        // Rounding can put the cosine of a pixel on the diagonal just above 1, where Acos is NaN.
                        double this_angle = Math.Acos(Math.Min(1, v_dot(from_corner, corner) / (v_mag(from_corner) * mag1)));
                        // 1 - angle/largest_angle falls from 1 on diagl to 0 at diagr and is
                        // scaled by Shad_Tr/255. Example: Shad_Tr 255 at half the largest angle
                        // gives 0.5, so R 200 becomes 100; Shad_Tr 0 turns these pixels black.
                        ratio = (1 - this_angle / largest_angle) * (Shad_Tr / 255d);
                        ColorBgra temp = get_pixel(base.SrcArgs.Surface, i, j);
                        temp.R = Int32Util.ClampToByte((int)(temp.R * ratio));
                        temp.G = Int32Util.ClampToByte((int)(temp.G * ratio));
                        temp.B = Int32Util.ClampToByte((int)(temp.B * ratio));
                        put_pixel(i, j, temp);
                    }
                }
            }
        }

        byte Back_Tr;
        byte Curl_Tr;
        byte Shad_Tr;
        double CurlPow;

        /// <summary>
        /// Colors the curled flap: pixels between diagl and diagr, outside the circle and not below
        /// diagb. It reads the destination, so it must follow paint_background and shade_under, and
        /// it blends the curl color over what they wrote while leaving alpha as found.
        /// </summary>
        public void shade_curl()
        {
            int i, j;
            ColorBgra temp = PC;
            ColorBgra curl_color = SC;
            vector_t from_point;
            vector_t corner_p;
            vector_t from_right;
            double mag1, mag2, angle1, angle2, brightness;
            // At Curl_Tr 255 the flap takes the full shaded curl color; at 0 the destination is
            // unchanged.
            double cTransp = Curl_Tr / 255d;

            corner_p = v_set(-(sel_width), -(sel_height));
            mag1 = v_mag(corner_p);
            from_right = v_set(-(sel_width - right_tangent.x), -(sel_height - right_tangent.y));
            mag2 = v_mag(from_right);
            // Same angle as largest_angle in shade_under.
            angle2 = Math.Acos(v_dot(corner_p, from_right) / (mag1 * mag2));

            if (Curl_Col == colorchoice.ColorWheel)
                curl_color = ColorW;
            else if (Curl_Col == colorchoice.Primary)
                curl_color = PC;
            else if (Curl_Col == colorchoice.Secondary)
                curl_color = SC;

            for (j = sel_height - 1; j >= 0; j--)
            {
                for (i = 0; i < sel_width; i++)
                {
                    if ((!left_of_diagl(i, j)) && (!right_of_diagr(i, j) && (!inside_circle(i, j)) && (!below_diagb(i, j))))
                    {
                        from_point.x = -(sel_width - i);
                        from_point.y = -(sel_height - j);
                        angle1 = Math.Acos(v_dot(from_point, corner_p) / (v_mag(from_point) * mag1));
                        // Brightness is 0 on diagl, 1 halfway across and 0 again at diagr.
                        // Example: angle1 = angle2 / 6 gives sin 0.5, which CurlPow 1.5 turns into
                        // about 0.354.
                        brightness = Math.Pow(Math.Sin(Math.PI * angle1 / angle2), CurlPow);
                        temp = get_pixel(base.DstArgs.Surface, i, j);
                        // Example: cTransp 0.5, brightness 1, curl R 255 and existing R 100 give
                        // 127.5 + 50, stored as 177.
                        temp.R = Int32Util.ClampToByte((int)(cTransp * (brightness * curl_color.R) + (1 - cTransp) * temp.R));
                        temp.G = Int32Util.ClampToByte((int)(cTransp * (brightness * curl_color.G) + (1 - cTransp) * temp.G));
                        temp.B = Int32Util.ClampToByte((int)(cTransp * (brightness * curl_color.B) + (1 - cTransp) * temp.B));

                        put_pixel(i, j, temp);
                    }
                }
            }
        }

        /// <summary>
        /// Keys shared by OnCreatePropertyCollection, OnCreateConfigUI and OnSetRenderInfo.
        /// </summary>
        public enum PropertyNames
        {
            colorW,
            backimage,
            back_tr,
            back_col,
            curlPow,
            curl_col,
            shad_tr,
            curl_tr,
            corner,
            axe,
            qlty
        }

        /// <summary>
        /// Geometry is always computed for lower_right; put_pixel and get_pixel mirror the frame
        /// for left and upper corners.
        /// </summary>
        public enum corners
        {
            upper_left,
            upper_right,
            lower_left,
            lower_right,
        }

        /// <summary>
        /// Horizontal swaps the frame's width and height, and put_pixel and get_pixel transpose
        /// back.
        /// </summary>
        public enum axis
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Source of the curl and back colors: the dialog's wheel color, or the host's primary or
        /// secondary color.
        /// </summary>
        public enum colorchoice
        {
            Primary,
            Secondary,
            ColorWheel
        }

        /// <summary>
        /// Selection bounding box; its edges set sel_x1..sel_y2 in OnSetRenderInfo.
        /// </summary>
        Rectangle selection;
        PdnRegion selectionRegion;
    }
}
