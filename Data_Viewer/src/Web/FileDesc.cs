/*
 * A file's name, path and size, held as a plain data record.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace Data_Viewer.Web
{
    public class FileDesc
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
    }
}
