using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace FileTagger
{
    /// <summary>
    /// Represents image of icon of file             
    /// </summary>        
    public class FileImageIcon
    {
        private string filePath;

        /// <summary>
        /// Creates new FileImageIcon
        /// </summary>
        /// <param name="filePath">Path to file</param>
        public FileImageIcon(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Get path to file
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
        }

        private ImageSource icon;

        /// <summary>
        /// Get icon of file
        /// </summary>
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                // The icon is extracted once and then cached, and a missing file leaves it null so
                // the next read tries again.
                if (icon == null)
                    if (File.Exists(FilePath))
                        using (System.Drawing.Icon sysicon = System.Drawing.Icon.ExtractAssociatedIcon(FilePath))
                            icon = Imaging.CreateBitmapSourceFromHIcon(sysicon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                return icon;
            }
        }
    }
}
