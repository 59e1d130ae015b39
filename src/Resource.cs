using System.Drawing;

namespace PageCurl
{
    /// <summary>
    /// The plug-in's pictures, embedded in the assembly. The icon is a blank 16×16 placeholder.
    /// </summary>
    public static class Resource
    {
        public static Bitmap PageCurl
        {
            get
            {
                return new Bitmap(typeof(Resource).Assembly.GetManifestResourceStream("PageCurl.png"));
            }
        }
    }
}
