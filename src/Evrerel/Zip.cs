/*
 * Wraps SharpZipLib to unpack a single gzip file, extract a zip archive into a folder, and test a
 * zip archive. ExtractFiles writes each entry under outputFolder, keeping its relative path. It
 * uses IsInsideFolder to skip entries whose resolved path falls outside that folder.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;

namespace Evrerel {
    public class Zip {
        public static void UnzipFile(string srcFile, string dstFile)
        {
            // Returns without writing anything when the source file does not exist.
            if (!File.Exists(srcFile)) return;
            
            using (var f_in = new GZipInputStream(File.OpenRead(srcFile)))
            {
                byte[] data = new byte[2048];
                // Creates the destination folder first so that File.Create does not fail on a
                // missing directory.
                Directory.CreateDirectory(Path.GetDirectoryName(dstFile));
                
                using (var f_out = File.Create(dstFile))
                {
                    StreamUtils.Copy(f_in, f_out, data);
                }
            }
        }
        
        public static void ExtractFiles(string zipPathAndFile, string outputFolder)
        {
            using (var zipInputStream = new ZipInputStream(File.OpenRead(zipPathAndFile))) 
            {
                ZipEntry zipEntry;
                while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                {
                    string directoryName = outputFolder;
                    string fileName = Path.GetFileName(zipEntry.Name);
                     
                    if (directoryName != string.Empty)
                        Directory.CreateDirectory(directoryName);
                    // Entries with an empty file name, such as directory entries, are skipped. So
                    // is any entry whose name contains ".ini" anywhere.
                    if (fileName != string.Empty && zipEntry.Name.IndexOf(".ini") < 0) 
                    {
                        string fullZipToPath = Path.Combine(directoryName, zipEntry.Name);
                        // Names containing ".." or a rooted path can resolve outside outputFolder,
                        // and such entries are skipped.
                        if (!IsInsideFolder(directoryName, fullZipToPath))
                            continue;
                        string dir = Path.GetDirectoryName(fullZipToPath);
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);

                        using (FileStream unzippedFileStream = File.Create(fullZipToPath)) 
                        {
                            int unzippedByteCount = 2048;
                            byte[] buffer = new byte[2048];
                            // Copies in 2048-byte chunks until Read returns 0, which marks the end
                            // of the current entry's data.
                            do 
                            {
                                unzippedByteCount = zipInputStream.Read(buffer, 0, buffer.Length);
                                if (unzippedByteCount > 0)
                                {
                                    unzippedFileStream.Write(buffer, 0, unzippedByteCount);
                                }
                            }
                            while (unzippedByteCount > 0);
                        }
                    }
                }
            }

        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // An empty folder means the current directory. The trailing separator stops a sibling
            // path such as "out2" from matching a base of "out".
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }

        public static bool TestArchive(string zipPathAndFile)
        {
            bool result = false;
            using (var zipFile = new ZipFile(zipPathAndFile)) {
                // Passing true makes TestArchive check each entry's data as well as the headers.
                result = zipFile.TestArchive(true);
            }
            return result;
        }
    }
}
