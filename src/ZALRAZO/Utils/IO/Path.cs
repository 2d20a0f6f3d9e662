/*
 * Static path helpers for quoting, separator handling, combining, making paths relative,
 * shortening them for display and extending the process PATH. Normalize and
 * EnsureTrailingSeparator feed MakeRelative, and IsDirectory drives ContainsDirName. The
 * IsDirectory, IsFile and ContainsDirName checks read the disk, so the paths they are given must
 * exist.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;

namespace ZALRAZO.Utils.IO
{
    public static class PathEx
    {
        public static void Open(string path)
        {
            Process.Start(path);
        }

        /// <summary>
        /// Rooted paths are expanded with GetFullPath before quoting; relative paths are quoted as
        /// given.
        /// </summary>
        public static string Shellify(string path)
        {
            // "path"
            if (System.IO.Path.IsPathRooted(path))
            {
                return string.Format("\"{0}\"", System.IO.Path.GetFullPath(path));
            }
            return string.Format("\"{0}\"", path);
        }

        /// <summary>
        /// On Windows '/' becomes '\'. Where both separators are '/', the path comes back
        /// unchanged.
        /// </summary>
        public static string Normalize(string path)
        {
            return path.Replace(System.IO.Path.AltDirectorySeparatorChar,
                System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Trailing whitespace is trimmed first. A path that already ends in either separator is
        /// returned as is.
        /// </summary>
        public static string EnsureTrailingSeparator(string path)
        {
            var _s = string.Format("{0}", System.IO.Path.DirectorySeparatorChar);
            var _s2 = string.Format("{0}", System.IO.Path.AltDirectorySeparatorChar);

            path = path.TrimEnd();
            if (path.EndsWith(_s) || path.EndsWith(_s2))  // already
                return path;

            // Keeps the path's own style: on Windows "a/b" gets "a/b/", while "a\b" gets "a\b\".
            if (path.Contains(_s2)) return path + _s2;
            return path + _s;
        }

        public static string CombinePaths(params string[] paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }
            // Folds from the left, so ("a","b","c") becomes Combine(Combine("a","b"),"c"). An
            // empty array throws InvalidOperationException.
            return paths.Aggregate(System.IO.Path.Combine);
        }

        public static string MakeRelative(string root, string sourcePath)
        {
            var _root = Normalize(root);
            var _path = Normalize(sourcePath);
            _root = EnsureTrailingSeparator(_root);
            // Removes every occurrence of the root, case-sensitively. On Windows, root "C:/proj"
            // and "C:/proj/src/a.cs" give "src\a.cs". A path outside the root comes back
            // normalized but otherwise unchanged.
            var _relativePath = _path.Replace(_root, string.Empty);
            return _relativePath;
        }

        public static bool AddtoEnvPath(string path, string root = null)
        {
            bool _isChanged = false;
            var _path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);

            // With a null or empty root, the path is used exactly as passed.
            if (root != null && !string.IsNullOrEmpty(root))
            {
                path = PathEx.Normalize(System.IO.Path.Combine(root, path));
            }

            // A plain substring test, so "C:\bin" counts as present if "C:\bin2" is already
            // listed. Nothing is added when PATH is unset, and the change affects only this
            // process.
            if (_path != null && !_path.Contains(path))
            {
                Environment.SetEnvironmentVariable("PATH",
                    string.Format("{0}{1}{2}", _path, System.IO.Path.PathSeparator, path),
                    EnvironmentVariableTarget.Process);
                _isChanged = true;
            }
            _path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
            return _isChanged;
        }

        public static bool ContainsDirName(string path, string dirName)
        {
            if (string.IsNullOrEmpty(path)) return false;

            if (IsDirectory(path) && System.IO.Path.GetFileName(path) == dirName) return true;

            // Climbs one parent per call until GetDirectoryName returns null above the root, which
            // ends the walk as false.
            return ContainsDirName(System.IO.Path.GetDirectoryName(path), dirName);
        }

        public static bool IsDirectory(string path)
        {
            path = System.IO.Path.GetFullPath(path);
            var _fa = File.GetAttributes(path);
            return ((_fa & FileAttributes.Directory) == FileAttributes.Directory);
        }

        public static bool IsFile(string path)
        {
            return !IsDirectory(path);
        }

        /// <summary>
        /// Worked case, with delimiter "…" and limit 15: "C:\dir\sub\file.txt" (19 characters)
        /// becomes "C:\di…\file.txt".
        /// </summary>
        public static string ShrinkPath( string absolutePath, int limit, string delimiter =  "…" )
        {
            if(string.IsNullOrEmpty(absolutePath))
            {           
                return "";                             
            }
            
            var fileName = System.IO.Path.GetFileName(absolutePath);          
            var lenFileName = fileName.Length;            
            var lenPath = absolutePath.Length;                        
            var restPath = absolutePath.Substring(0, lenPath - lenFileName);
            var lenDelimiter = delimiter.Length;
            var lenDelFileName = lenFileName + lenDelimiter;
            var slash = absolutePath.IndexOf("/") > -1 ? "/" : "\\";
            
            // A limit below twice the delimiter plus one character leaves no room for anything, so
            // the result is empty.
            if(limit < 2 * lenDelimiter + 1)
            {                                      
                return "";                              
            }
            if(limit >= lenPath)
            {                                                 
                return absolutePath;
            }
            // Only part of the file name fits: with limit 6, "file.txt" becomes "…file…".
            if(limit < lenDelFileName)
            {                       
                return delimiter + fileName.Substring(0, limit - 2 * lenDelimiter) + delimiter;
            }
            if(limit == lenDelFileName)
            {
                return delimiter + fileName;
            }
            // The one character subtracted beyond the delimiter and file name reserves room for
            // the separator placed before the file name.
            var restPathFit = restPath.Substring(0, limit - (lenDelFileName + 1));
            return restPathFit + delimiter + slash + fileName;
        }
    }
}
