// Stand-in for the host's API (namespace PaintDotNet.Effects): the image editor that loads the plug-in
// is not rebuilt. The public calls are what the host does with an effect: create its properties, its
// dialog's control info and window properties, hand it its surfaces and run it.
using System.Drawing;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
    public enum EffectFlags
    {
        Configurable
    }

    public class EffectEnvironmentParameters
    {
        readonly Rectangle? selection;

        /// <param name="selection">The selected rectangle, or null where nothing is selected.</param>
        public EffectEnvironmentParameters(ColorBgra primaryColor, ColorBgra secondaryColor, Rectangle? selection)
        {
            PrimaryColor = primaryColor;
            SecondaryColor = secondaryColor;
            this.selection = selection;
        }

        public ColorBgra PrimaryColor { get; }
        public ColorBgra SecondaryColor { get; }

        public PdnRegion GetSelection(Rectangle boundingRect)
        {
            return new PdnRegion(selection.HasValue ? Rectangle.Intersect(selection.Value, boundingRect) : boundingRect);
        }
    }

    public class PropertyBasedEffectConfigToken
    {
        readonly PropertyCollection properties;

        public PropertyBasedEffectConfigToken(PropertyCollection properties)
        {
            this.properties = properties;
        }

        public T GetProperty<T>(object propertyName) where T : Property
        {
            return (T)properties[propertyName];
        }
    }

    public abstract class PropertyBasedEffect
    {
        volatile bool cancelRequested;

        /// <summary>
        /// The flags argument is dropped here. In Paint.NET, EffectFlags.Configurable marks an
        /// effect that has a settings dialog.
        /// </summary>
        protected PropertyBasedEffect(string name, Image image, string subMenuName, EffectFlags flags)
        {
            Name = name;
            Image = image;
            SubMenuName = subMenuName;
        }

        public string Name { get; }
        public Image Image { get; }
        public string SubMenuName { get; }
        public EffectEnvironmentParameters EnvironmentParameters { get; set; }
        protected RenderArgs SrcArgs { get; private set; }
        protected RenderArgs DstArgs { get; private set; }

        protected bool IsCancelRequested
        {
            get { return cancelRequested; }
        }

        public void SignalCancelRequest()
        {
            cancelRequested = true;
        }

        public PropertyCollection CreatePropertyCollection()
        {
            return OnCreatePropertyCollection();
        }

        public ControlInfo CreateConfigUI(PropertyCollection props)
        {
            return OnCreateConfigUI(props);
        }

        public PropertyCollection CreateWindowProperties()
        {
            // The host's window property collection holds more entries than the three that this
            // stub creates.
            PropertyCollection props = new PropertyCollection(new[]
            {
                new Property(ControlInfoPropertyNames.WindowHelpContentType, null),
                new Property(ControlInfoPropertyNames.SubtitleText, null),
                new Property(ControlInfoPropertyNames.WindowHelpContent, null)
            });
            OnCustomizeConfigUIWindowProperties(props);
            return props;
        }

        public void SetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            DstArgs = dstArgs;
            SrcArgs = srcArgs;
            OnSetRenderInfo(token, dstArgs, srcArgs);
        }

        public void Render(Rectangle[] rois, int startIndex, int length)
        {
            OnRender(rois, startIndex, length);
        }

        protected abstract PropertyCollection OnCreatePropertyCollection();

        protected virtual ControlInfo OnCreateConfigUI(PropertyCollection props)
        {
            return CreateDefaultConfigUI(props);
        }

        protected static ControlInfo CreateDefaultConfigUI(PropertyCollection props)
        {
            return new ControlInfo(props);
        }

        protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
        {
        }

        protected virtual void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
        {
        }

        protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);
    }
}
