/*
 * Small file helpers: a read that reports failure instead of throwing, a write that first creates
 * the parent folder, and path separator normalisation.
 */
using System;
using System.IO;
using UnityEngine;

namespace Template.Scripts.Utilities
{
    public static class FileUtilities
    {
        public static bool TryReadFromFile(string path, out string content)
        {
            content = null;
            try
            {
                // A missing file returns false without logging; only exceptions are logged.
                if (!File.Exists(path)) return false;
                content = File.ReadAllText(path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[FileUtilities] Failed to read '{path}': {e.Message}");
                return false;
            }
        }

        public static void WriteToFile(string path, string content)
        {
            string directory = Path.GetDirectoryName(path);
            // A bare file name has an empty directory part, so no folder is created.
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// Null stays null; both kinds of slash become the platform separator.
        /// </summary>
        public static string NormalizePathSeparators(string path) =>
            path?.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
    }
}
