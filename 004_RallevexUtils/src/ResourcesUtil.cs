/*
 * Reads manifest resources as streams and copies them to files. The short overloads take the
 * caller's assembly and route through the three-argument forms, and SaveResourceAsFile builds on
 * GetResourceStream.
 */
using System.IO;
using System.Reflection;
using Rallevex.Utils.IO;

namespace Rallevex.Utils
{
    /// <summary>
    /// 资源管理辅助类.
    /// </summary>
    public static class ResourcesUtil {
        public static Stream GetResourceStream(string resName) {
            // GetCallingAssembly is the assembly of the method that called this one, so calling
            // through another helper changes which assembly is searched.
            return GetResourceStream(resName, System.Reflection.Assembly.GetCallingAssembly(), true);
        }

        /// <summary>
        /// 获取资源的Stream.
        /// </summary>
        public static Stream GetResourceStream(string resName, Assembly assembly, bool pcheck = true) {
            Stream result = assembly.GetManifestResourceStream(resName);
            // With pcheck false, a missing resource comes back as null for the caller to handle.
            if (pcheck) PCheck.IsNotNull(result, "资源'" + resName + "'没有在'" + assembly.FullName + "中定义");
            return result;
        }

        /// <summary>
        /// 把资源存成文件.
        /// </summary>
        public static void SaveResourceAsFile(string fileName, string resName) {
            SaveResourceAsFile(fileName, resName, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// 把资源存成文件
        /// </summary>
        public static void SaveResourceAsFile(string fileName, string resName, Assembly assembly) {
            // Both streams are disposed on exit, destination first, even if the copy throws.
            using(Stream fs = GetResourceStream(resName, assembly)) {
                using(var stream = FS.OpenWrite(fileName, 4096, true)) {
                    FileUtil.CopyStream(fs, stream);
                }
            }
        }
    }
}
