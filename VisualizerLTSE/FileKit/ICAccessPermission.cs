using System;
using System.IO;

namespace com.dormetro.windows.FileKit
{
    public class ICAccessPermission
    {
        /// <summary>
        /// A folder passes when a file can be made in it; the probe file is deleted on close.
        /// </summary>
        public static void CheckFilePathAccessPermission(string path, out bool isAccess)
        {
            try
            {
                using (new FileStream(Path.Combine(path, Path.GetRandomFileName()), FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                isAccess = true;
            }
            catch (Exception)
            {
                isAccess = false;
            }
        }
    }
}
