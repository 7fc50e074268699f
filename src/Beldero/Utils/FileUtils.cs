/*
 * Path helpers that return directories with "/" separators and a trailing slash, a relative-path
 * builder, directory create, copy and clear helpers, and thin wrappers over Unity's Resources
 * loading. StripExtension and the add_ext SplitPath both go through the four-output SplitPath, so
 * they share its separator and trailing-slash rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Beldero.Utils
{
    public static class FileUtils
    {
        static char[] dir_separators =
        {
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar,
        };

        public static string StripFilename(string path, bool normalize_separator = false)
        {
            // For "Assets/Data/x.json" this gives "Assets/Data", with the platform's separator;
            // for a bare "x.json" it gives an empty string, and no slash is appended below.
            string dir_name = Path.GetDirectoryName(path);

            if (normalize_separator)
            {
                dir_name = dir_name.Replace("\\", "/");

            }

            // Adds one "/" unless the directory already ends in either separator, so "Assets/Data"
            // becomes "Assets/Data/".
            if (!String.IsNullOrEmpty(dir_name)
                && !dir_name.EndsWith("/")
                && !dir_name.EndsWith("\\"))
            {
                dir_name += "/";
            }


            return dir_name;
        }

        public static string StripExtension(string path)
        {
            SplitPath(path, out string dir_name, out string file_name, out string ext);
            // Example: "Assets/Tex/wood.png" gives "Assets/Tex/wood"; an empty path gives "".
            return dir_name + file_name;
        }

        public static void SplitPath(string path, out string dir, out string file, bool add_ext = false)
        {
            SplitPath(path, out dir, out file, out string ext);
            if (add_ext)
            {
                file += ext;
            }
        }

        public static void SplitPath(string path, out string dir, out string file, out string ext)
        {
            // Null or empty input yields three empty strings without reaching the Path calls.
            if (String.IsNullOrEmpty(path))
            {
                ext = "";
                file = "";
                dir = "";
                return;
            }

            // Example: "Assets/Tex/wood.png" gives ext ".png" (dot included), file "wood" and dir
            // "Assets/Tex/"; a bare "wood.png" leaves dir empty.
            ext = Path.GetExtension(path);
            file = Path.GetFileNameWithoutExtension(path);
            dir = Path.GetDirectoryName(path).Replace("\\", "/");
            if (!String.IsNullOrEmpty(dir) && !dir.EndsWith("/"))
            {
                dir += "/";
            }
        }

        public static string RelativePath(string absPath, string relTo)
        {
            // Splitting on both separator characters lets mixed "\" and "/" paths give the same
            // components; a trailing separator leaves an empty last component.
            var absDirs = absPath.Split(dir_separators);
            var relDirs = relTo.Split(dir_separators);

            // Stays -1 when even the first components differ, which selects the early return
            // below.
            var matched_id = -1;

            { // Get the shortest of the two paths
                var len = Math.Min(absDirs.Length, relDirs.Length);

                // Use to determine where in the loop we exited
                int lastCommonRoot;
                // Find common root

                for (lastCommonRoot = 0; lastCommonRoot < len; lastCommonRoot++)
                {
                    // Components are compared with ordinal, case-sensitive string equality, and
                    // the loop stops at the first difference.
                    if (absDirs[lastCommonRoot] != relDirs[lastCommonRoot])
                        break;

                    matched_id = lastCommonRoot;
                }
            }

            if (matched_id == -1)
            {
                // With no common root there is nothing to climb from, so relTo comes back
                // unchanged.
                return relTo;
            }

            var sb = new System.Text.StringBuilder();

            // Each absPath component past the common root, a final file name included, adds one
            // "../"; empty components add none. Example: "A/B/C" against "A/D/e.txt" shares "A",
            // adds "../../", and the next loop appends "D/e.txt".
            for (var i = matched_id + 1; i < absDirs.Length; i++)
            {
                if (absDirs[i].Length == 0)
                {
                    continue;
                }

                sb.Append("../");
            }

            for (var i = matched_id + 1; i < relDirs.Length; i++)
            {
                sb.Append(relDirs[i]);
                if (i < relDirs.Length - 1)
                    sb.Append("/");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Убедиться, что такой каталог существует
        /// </summary>
        public static void EnsureDir(string path, bool ignore_after_slash = true)
        {
            // A trailing separator marks the whole path as a directory; otherwise, by default, the
            // last component is dropped as a file name, so "Data/Saves/slot1.sav" creates
            // "Data/Saves", parents included.
            if (path.EndsWith("/") || path.EndsWith("\\"))
                path = path.TrimEnd('/', '\\');
            else if (ignore_after_slash)
                path = Path.GetDirectoryName(path);

            // A bare file name leaves no directory part, and there is nothing to create.
            if (!String.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        public static void CopyDirectory(string source, string target)
        {
            // A missing source is ignored without an error.
            if (!Directory.Exists(source))
            {
                return;
            }

            CopyDirectory(new DirectoryInfo(source), new DirectoryInfo(target));
        }

        public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target)
        {
            // Create is a no-op on an existing directory, so copying merges into it; CopyTo is
            // called without overwrite, so a file already at the destination raises an
            // IOException.
            target.Create();
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                CopyDirectory(dir, target.CreateSubdirectory(dir.Name));
            }
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name));
            }
        }

        /// <summary>
        /// Очистить каталог: удалить все файлы и подкаталоги
        /// </summary>
        public static void ClearDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            // Only the contents are removed and the directory itself is kept; a missing directory
            // is ignored.
            ClearDirectory(new DirectoryInfo(path));
        }

        public static void ClearDirectory(DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Загрузить объект из ресурсов
        /// </summary>
        public static T LoadResource<T>(string resources_path) where T : UnityEngine.Object
        {
            // The path is relative to a Resources folder and has no extension; Resources.Load
            // returns null when nothing of type T is found.
            return Resources.Load<T>(resources_path);
        }

        /// <summary>
        /// Загрузить список объектов из ресурсов
        /// </summary>
        public static IList<T> LoadResources<T>(string resources_path) where T : UnityEngine.Object
        {
            return Resources.LoadAll<T>(resources_path);
        }
    }
}
