using PaintDotNet;
using System;

namespace PageCurlEffect
{
    /// <summary>
    /// The support info the host shows for the plug-in, named by the attribute on PageCurlFx.
    /// </summary>
    public class PluginSupportInfo : IPluginSupportInfo
    {
        public string DisplayName
        {
            get
            {
                return PageCurlFx.StaticName;
            }
        }

        public string Author
        {
            get
            {
                return "MelraRio";
            }
        }

        public string Copyright
        {
            get
            {
                return PageCurlFx.StaticCopyright;
            }
        }

        public Version Version
        {
            get
            {
                return typeof(PageCurlFx).Assembly.GetName().Version;
            }
        }
    }
}
