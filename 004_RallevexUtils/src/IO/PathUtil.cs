/*
 * Static helpers for path strings: taking the last name in a path, ensuring a trailing separator,
 * and inserting a suffix before the extension.
 */
using System;
using System.IO;

namespace Rallevex.Utils.IO {
    /// <summary>
    /// 路径处理工具类
    /// </summary>
    public static class PathUtil
    {
        #region 获取路径
        /// <summary>
        /// 获取最后一个部分路径的简写
        /// </summary>
        public static string GetLastPart(string path) {
            var v = Path.GetFileName(path);
            // GetFileName returns an empty string when the path ends in a separator, so the name
            // is taken again from path.Slice(0, -1).
            if (v.Length == 0) {
                path = path.Slice(0, -1);
                v = Path.GetFileName(path);
            }
            return v;
        }
        #endregion

        #region 增加斜杠
        /// <summary>
        /// 增加斜杠
        /// </summary>
        public static string AppendSeperator(string path) {
            // Null or empty input throws before path[path.Length - 1] is read. Either separator
            // character counts as already present.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("path");
            var last = path[path.Length - 1];
            if (last != Path.DirectorySeparatorChar && last != Path.AltDirectorySeparatorChar)
                return path + Path.DirectorySeparatorChar;
            return path;
        }
        #endregion

        #region AddSurfixWithoutChangeExt
        /// <summary>
        /// 添加后缀，但是不能改变扩展名.
        /// </summary>
        public static string AddSurfixWithoutChangeExt(this string path,string surfix) {
            PCheck.Assert(!string.IsNullOrWhiteSpace(path));
            PCheck.Assert(!string.IsNullOrEmpty(surfix));
            string name, ext;
            path.RPartition(".",out name, out ext);

            // With an empty name, the text sits in ext, so it moves to name and the suffix is
            // appended with no extension.
            if (name.Length == 0) {
                name = ext;
                ext = string.Empty;
            }
            else if (ext.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}) != -1) {
                name = path;
                ext = string.Empty;
            }

            if (ext.Length == 0) {
                return name + surfix;
            }
            else {
                return name + surfix + "." + ext;
            }
        }
        #endregion
    }
}
