using System.IO;

namespace Quarevel.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// The file name of a path, without its folder.
        /// </summary>
        public static string GetFileOnly(string path)
        {
            return Path.GetFileName(path);
        }
    }
}
