/*
 * Creates the folder and any missing parents, then opens folder/fileName write-only in the given
 * mode. The caller must dispose the returned writer to flush and close the file.
 */
using System.IO;
using System.Text;

namespace Garravik.Framework
{
    /// <summary>
    /// 文件处理
    /// </summary>
    public class WinFile
    {
        /// <summary>
        /// 取文件的StreamWriter,文件夹不存在时建立
        /// </summary>
        public static StreamWriter GetFileSW(string folder, string fileName, FileMode mode, Encoding encoding)
        {
            Directory.CreateDirectory(folder);
            return new StreamWriter(new FileStream(Path.Combine(folder, fileName), mode, FileAccess.Write), encoding);
        }
    }
}
