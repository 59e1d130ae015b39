/*
 * Acts as a minimal host for PageCurlFx from the command line. Main splits the arguments into a UI
 * culture, an optional selection rectangle and name=value settings. Run then prints the menu
 * entry, the support info, each dialog control and the help window. It applies the settings to the
 * property collection, renders the curl over the selection and writes the result as a PNG. The
 * exit code is 2 for bad usage, 1 for a setting that is refused, and 0 once the file is written.
 */
using PageCurlEffect;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Example
{
    /// <summary>
    /// Plays the host's part: shows the plug-in's menu entry, dialog and help, then curls a PNG.
    /// Usage: Example.exe in.png out.png [lang=fr|ru] [selection=x,y,width,height] [name=value ...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Both file paths are required, so fewer than two arguments stops here with exit code
            // 2.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Example.exe in.png out.png [lang=fr|ru] [selection=x,y,width,height] [name=value ...]");
                return 2;
            }
            Rectangle? selection = null;
            List<string[]> settings = new List<string[]>();
            foreach (string arg in args.Skip(2))
            {
                // A count of 2 splits only at the first '=', so any later '=' stays in the value.
                string[] pair = arg.Split(new[] { '=' }, 2);
                if (pair[0] == "lang")
                    // Set before PageCurlFx is first used: it reads the UI language once.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(pair[1]);
                else if (pair[0] == "selection")
                {
                    // For example, "selection=10,6,20,12" gives a 20×12 rectangle whose upper left
                    // corner is at (10, 6).
                    int[] r = pair[1].Split(',').Select(int.Parse).ToArray();
                    selection = new Rectangle(r[0], r[1], r[2], r[3]);
                }
                else
                    settings.Add(pair);
            }
            // Settings keep their command-line order and are applied in that order, so a later
            // duplicate name overrides an earlier one.
            return Run(args[0], args[1], selection, settings);
        }

        static int Run(string input, string output, Rectangle? selection, List<string[]> settings)
        {
            // A new host has black as its primary colour and white as its secondary.
            PageCurlFx fx = new PageCurlFx();
            // These must be set before CreatePropertyCollection, because the defaults are built
            // from them: the tests expect the colour wheel to start at the primary colour.
            fx.EnvironmentParameters = new EffectEnvironmentParameters(
                ColorBgra.FromBgra(0, 0, 0, 255), ColorBgra.FromBgra(255, 255, 255, 255), selection);

            Console.WriteLine("Menu: " + fx.SubMenuName + " > " + fx.Name + " (icon " + fx.Image.Width + "x" + fx.Image.Height + ")");
            // The support info is found the way the host finds it: the attribute names a type,
            // which is created by reflection.
            PluginSupportInfoAttribute attribute = fx.GetType().GetCustomAttribute<PluginSupportInfoAttribute>();
            IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(attribute.Type);
            Console.WriteLine("Support info: " + info.DisplayName + ", by " + info.Author + ", version " + info.Version);
            Console.WriteLine(info.Copyright);

            Console.WriteLine();
            Console.WriteLine("Dialog:");
            PropertyCollection props = fx.CreatePropertyCollection();
            ControlInfo ui = fx.CreateConfigUI(props);
            foreach (Property property in props)
            {
                PropertyControlInfo control = ui.FindControlForPropertyName(property.Name);
                object label;
                // The label falls back to Description when DisplayName is missing or empty, as it
                // is for the keep-image checkbox.
                if (!control.ControlProperties.TryGetValue(ControlInfoPropertyNames.DisplayName, out label) || string.Empty.Equals(label))
                    control.ControlProperties.TryGetValue(ControlInfoPropertyNames.Description, out label);
                // A null ControlType means the host's default control for that property type.
                string line = "  " + property.Name + " = " + property.Value + ": \"" + label + "\", " + (control.ControlType?.ToString() ?? "default control");
                StaticListChoiceProperty choice = property as StaticListChoiceProperty;
                if (choice != null)
                    line += " [" + string.Join(" | ", choice.ValueChoices.Select(control.GetValueDisplayName)) + "]";
                Console.WriteLine(line);
            }

            PropertyCollection window = fx.CreateWindowProperties();
            Console.WriteLine();
            Console.WriteLine("Window: " + window[ControlInfoPropertyNames.SubtitleText].Value
                + " (help as " + window[ControlInfoPropertyNames.WindowHelpContentType].Value + ")");
            Console.WriteLine(window[ControlInfoPropertyNames.WindowHelpContent].Value);

            try
            {
                foreach (string[] setting in settings)
                {
                    // An unknown name throws KeyNotFoundException, which the filter below catches.
                    Property property = props[setting[0]];
                    Type type = property.Value.GetType();
                    // The target type comes from the property's current value. Enums are parsed by
                    // member name, and everything else is converted with the invariant culture, so
                    // "1.5" reads the same under any lang. A value out of range makes the
                    // property's setter throw ArgumentOutOfRangeException, an ArgumentException,
                    // and the old value is kept.
                    property.Value = type.IsEnum ? Enum.Parse(type, setting[1])
                        : Convert.ChangeType(setting[1], type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (e is KeyNotFoundException || e is ArgumentException || e is FormatException)
            {
                // A refused setting ends the run before anything is rendered or written.
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            // The destination starts as the picture, so what lies outside the selection stays.
            Surface src = Load(input);
            // A second load gives a separate surface, so the effect reads unchanged source pixels
            // while it writes the destination.
            Surface dst = Load(input);
            fx.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
            // The selection is intersected with the picture's bounds and rendered as one
            // rectangle, with start index 0 and length 1.
            fx.Render(new[] { fx.EnvironmentParameters.GetSelection(src.Bounds).GetBoundsInt() }, 0, 1);
            Save(dst, output);
            Console.WriteLine();
            Console.WriteLine("Wrote " + output);
            return 0;
        }

        /// <summary>
        /// Copies the bitmap one pixel at a time, moving GDI+'s ARGB channels into the BGRA struct.
        /// </summary>
        static Surface Load(string path)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                Surface surface = new Surface(bitmap.Width, bitmap.Height);
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        surface[x, y] = ColorBgra.FromBgra(c.B, c.G, c.R, c.A);
                    }
                return surface;
            }
        }

        static void Save(Surface surface, string path)
        {
            // The 32-bit ARGB format keeps the alpha channel, so the transparency settings survive
            // in the PNG.
            using (Bitmap bitmap = new Bitmap(surface.Width, surface.Height, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < surface.Height; y++)
                    for (int x = 0; x < surface.Width; x++)
                    {
                        ColorBgra c = surface[x, y];
                        bitmap.SetPixel(x, y, Color.FromArgb(c.A, c.R, c.G, c.B));
                    }
                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}
