/*
 * Collects files from a mix of file and directory paths, deletes files once they are no longer
 * locked, writes and reads whole files, and lists the image formats of the installed GDI+
 * encoders. GetFiles and the recursive walk share the files list: GetFiles replaces it, then the
 * walk appends to it. The static members need no instance, and Dispose only drops the list
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace InvoiceFormatter.Helpers
{
    public class FileHelper : IDisposable
    {
        /// <summary>
        /// List shared with the recursive walk; each GetFiles call starts a new one, so lists
        /// returned earlier are not changed later.
        /// </summary>
        private List<FileInfo> files = null;

        public FileHelper()
        { 
            files = new List<FileInfo>();
        }
        public List<FileInfo> GetFiles(string[] fileOrDirectoryNames)
        {
            files = new List<FileInfo>();
            // Paths that are neither an existing directory nor an existing file are skipped
            // without a message. A file named twice, or reached through overlapping directories,
            // is added twice.
            foreach (var fileOrDirectoryName in fileOrDirectoryNames)
            {
                // An exception from the walk, such as a denied subdirectory, is logged here and
                // the loop goes on with the next name; files already added stay in the list.
                try
                {
                    if (Directory.Exists(fileOrDirectoryName))
                    {
                        var directoryInfo = new DirectoryInfo(fileOrDirectoryName);
                        GetRecursiveFileInfoFromDirectory(directoryInfo);
                    }
                    else if (File.Exists(fileOrDirectoryName))
                    {
                        files.Add(new FileInfo(fileOrDirectoryName));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            return files;
        }

        /// <summary>
        /// Adds the directory's files, then descends into each subdirectory depth-first, so a
        /// parent's files come before its children's. Exceptions from GetFiles or GetDirectories
        /// are not caught here and end the walk of the whole top-level directory.
        /// </summary>
        internal void GetRecursiveFileInfoFromDirectory(DirectoryInfo directoryInfo)
        {
            foreach (var file in directoryInfo.GetFiles())
            {
                try
                {
                    files.Add(file);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            foreach (var directory in directoryInfo.GetDirectories())
            {
               GetRecursiveFileInfoFromDirectory(directory);
            }

        }

        /// <summary>
        /// Opens for reading while letting only other readers share; if another handle writes or
        /// denies sharing, the open throws IOException and the file counts as locked.
        /// FileNotFoundException derives from IOException, so a missing file also reads as locked;
        /// other exceptions propagate.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            try
            {
                using (file.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static bool IsFileLocked(string fileName)
        {
            return IsFileLocked(new FileInfo(fileName));
        }


        public static bool DeleteFile(string fileName)
        { 
            return DeleteFile(new FileInfo(fileName));
        }

        public static bool DeleteFile(FileInfo fileInfo)
        {
            if (!fileInfo.Exists) // Zieldatei wurde bereits gelöscht.
            {
                return true;
            }
            // The count is tested before it is raised, so after 61 one-second waits counter is 61,
            // the next locked check returns false, and the file stays in place.
            int counter = 0;
            while (IsFileLocked(fileInfo))
            {
                if (counter > 60) // 1 Minute Wartezeit.
                {
                    return false;
                }
                counter++;
                System.Threading.Thread.Sleep((int)new TimeSpan(0, 0, 1).TotalMilliseconds);
            }
            fileInfo.Delete();
            return true;
        }
        
        /// <summary>
        /// Creates or truncates the file and writes the bytes; true means the write finished, and
        /// any exception is rethrown instead of returning false.
        /// </summary>
        public bool SaveByteArrayToFile(string fullFileName, byte[] arrayToWrite)
        {
            bool isSaving = false;
            try
            {
                using (FileStream fileStream = new FileStream(fullFileName, FileMode.Create, FileAccess.Write))
                {
                    BinaryWriter binaryWriter = new BinaryWriter(fileStream);

                    binaryWriter.Write(arrayToWrite);
                    binaryWriter.Flush();
                    fileStream.Flush();
                    fileStream.Close();
                }
                isSaving = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSaving;
        }

        /// <summary>
        /// Returns an empty string both for a missing file and for any read error, so callers
        /// cannot tell an empty file from a failure.
        /// </summary>
        internal string GetContentFromFile(string fileName)
        {
            string contents = string.Empty;

            try
            { 
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    contents = File.ReadAllText(fileName);
                }
                fileInfo = null;
            }
            catch
            {}

            return contents;
        }

        /// <summary>
        /// Reads the extensions of the GDI+ encoders: a codec listing '*.JPG;*.JPEG' gives '.jpg'
        /// and '.jpeg', lowercased with the current culture.
        /// </summary>
        internal static List<string> GetSupportedImageDecoders()
        {
            List<string> list = new List<string>();
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo imageCodecInfo in encoders)
            {
                string[] extensions = imageCodecInfo.FilenameExtension.Split(';');
                foreach (string extension in extensions)
                {
                    list.Add(extension.Replace("*", string.Empty).ToLower());
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a file-dialog filter, an 'Images' entry with all patterns first, then one entry
        /// per encoder. For codecs '*.BMP' and '*.GIF' the result is 'Images (*.bmp, *.gif,
        /// )|*.bmp;*.gif;|Windows Bitmap (*.bmp)|*.bmp|Graphics Interchange Format (*.gif)|*.gif'.
        /// </summary>
        public static string GetSupportedImageDecodersFilter()
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            string filter = string.Empty;
            foreach (ImageCodecInfo codec in encoders)
            {
                string codecFilter = codec.FilenameExtension.ToLowerInvariant();
                filter += string.Format("{0};", codecFilter);
            }
            StringBuilder sbFilter = new StringBuilder(500)
                .AppendFormat("Images ({0})|{1}", filter.Replace(";", ", "), filter);
            foreach (ImageCodecInfo codec in encoders)
            {
                string codecExtension = codec.FilenameExtension.ToLowerInvariant();
                string codecName;
                switch (codec.FormatDescription)
                {
                    case "BMP":
                        codecName = "Windows Bitmap";
                        break;
                    case "JPEG":
                        codecName = "JPEG file";
                        break;
                    case "GIF":
                        codecName = "Graphics Interchange Format";
                        break;
                    case "TIFF":
                        codecName = "Tagged Image File Format";
                        break;
                    case "PNG":
                        codecName = "Portable Network Graphics";
                        break;
                    default:
                        codecName = codec.FormatDescription;
                        break;
                }
                sbFilter.AppendFormat("|{0} ({1})|{2}", codecName, codecExtension.Replace(";", ", "), codecExtension);
            }
            return sbFilter.ToString();
        }

        public void Dispose()
        {
            files = null;
        }
    }
}
