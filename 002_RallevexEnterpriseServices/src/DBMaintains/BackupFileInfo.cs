/*
 * Immutable record of a database backup (name, decimal version, backup time) that round-trips
 * through the library's binary writer and reader.
 */
using System;
using Rallevex.Utils.IO;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    public class BackupFileInfo
    {
        public readonly string DataBaseName;
        public readonly decimal DataBaseVersion;  //备份文件版本号用decimal表示
        public readonly DateTime BackupTime;  //备份文件时间

        public BackupFileInfo(string databaseName, decimal databaseVersion, DateTime backupTime)
        {
            DataBaseName = databaseName;
            DataBaseVersion = databaseVersion;
            BackupTime = backupTime;
        }
        
        /// <summary>
        /// Writes the three fields in a fixed order that ReadFromStream reads back by position, so
        /// adding or reordering a field means changing both methods together.
        /// </summary>
        internal void SaveToStream(RallevexBinaryWriter writer)
        {
            writer.Write(DataBaseName);
            writer.Write(DataBaseVersion);
            writer.Write(BackupTime);
        }
        
        internal static BackupFileInfo ReadFromStream(RallevexBinaryReader reader)
        {
            return new BackupFileInfo(reader.ReadString(),
                                            reader.ReadDecimal(),
                                            reader.ReadDateTime());
        }
    }
}
