/*
 * Maps string keys to cache files named by their MD5 hash in the persistent data folder, and
 * copies directory trees recursively with an optional name filter.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;


namespace JALSALOR.Foundation
{
    public class IOUtil
    {
        public static string CachePath => Application.persistentDataPath;

        public static string GetCacheFile(string key)
        {
            // Hashing turns any key, even one with path characters, into a fixed file name, and
            // equal keys always reach the same file.
            string md5 = MD5(key);
            return Path.Combine(CachePath, md5);
        }

        public static string MD5(string input)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // X2 writes each of the 16 hash bytes as two uppercase hex digits, so the
                    // result is 32 characters.
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool overwrite = true, Func<string, bool> exclude = null)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subfolders are listed before the destination is created, so a destination newly made
            // inside the source is not copied into itself at this level.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // The filter sees only the bare file or folder name, and true means skip; an
                // excluded folder drops its whole subtree.
                if (exclude == null || !exclude.Invoke(file.Name))
                {
                    string temppath = Path.Combine(destDirName, file.Name);
                    // With overwrite false, an existing target file makes CopyTo throw.
                    file.CopyTo(temppath, overwrite);
                }
            }
            foreach (DirectoryInfo subdir in dirs)
            {
                if (exclude == null || !exclude.Invoke(subdir.Name))
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // The same overwrite flag and filter are passed down to every level.
                    DirectoryCopy(subdir.FullName, temppath, overwrite, exclude);
                }
            }
        }
    }
}
