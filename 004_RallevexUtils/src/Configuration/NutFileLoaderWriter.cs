/*
 * Moves values between a ConfigurationCenter and a NutFile. Each item is matched to a file entry
 * by its name and converted with a converter chosen from its data type. Writing re-reads the
 * existing file first, so entries that no item mentions stay in place.
 */
using Rallevex.Utils.IO;

namespace Rallevex.Utils.Configuration
{
    public static class NutFileLoaderWriter
    {
        public static void Load(string filename, ConfigurationCenter center)
        {
            NutFile file = NutFile.Parse(FS.OpenReader(filename), filename);
            foreach (var item in center)
            {
                // When an entry is absent, ReadByType gets null and the item's value becomes null,
                // not a converted default.
                var value = file.GetRaw(item.Name);
                item.Value = ReadByType(value, item.DataType);
            }
        }

        private static object ReadByType(string raw, ItemDataType itemDataType)
        {
            if (raw == null) return null;
            return IO.NutFromConverters.GetByType(ItemDataTypeUtil.ToType(itemDataType))(raw);
        }

        public static void Write(string filename, ConfigurationCenter center)
        {
            // The file is parsed again before writing, so that entries not in the center survive
            // the rewrite.
            NutFile file = NutFile.Parse(FS.OpenReader(filename), filename);
            foreach (var item in center)
            {
                if (item.HasValue) file.SetRaw(item.Name, ConvertToRaw(item));
                else file.Remove(item.Name);
            }
            // Items without a value are removed from the file instead of being written empty.
            file.Write(FS.OpenWriter(filename, null, true));
        }

        private static string ConvertToRaw(BaseConfigurationItem item)
        {
            return IO.NutToConverters.GetByType(ItemDataTypeUtil.ToType(item.DataType))(item.Value);
        }
    }
}
