using System.Drawing;
using System.IO;

namespace Data_Viewer.Properties
{
    /// <summary>
    /// The images and the user guide embedded in the assembly (see the project file for their
    /// resource names).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap midalia_logo_300x58
        {
            get { return GetBitmap("Data_Viewer.Resources.General.midalia_logo_300x58.png"); }
        }

        internal static Bitmap midalia_logo_300x58_transparent
        {
            get { return GetBitmap("Data_Viewer.Resources.General.midalia_logo_300x58_transparent.png"); }
        }

        internal static byte[] Datasly_User_Guide
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Data_Viewer.Resources.Datasly_User_Guide.pdf"))
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }

        private static Bitmap GetBitmap(string name)
        {
            // The pixels are copied, because a Bitmap read from a stream needs that stream open.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (Bitmap bitmap = new Bitmap(stream))
            {
                return new Bitmap(bitmap);
            }
        }
    }
}
