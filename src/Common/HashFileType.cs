/*
 * Two-way mapping between FileTypeFlag values and their display names.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tormera.Devices.DataCollection.Common
{
    public static class HashFileType
    {
        public static readonly Dictionary<FileTypeFlag, string> Lookup =
            new Dictionary<FileTypeFlag, string>
                {
                {FileTypeFlag.PVR, "PVR"}, 
                {FileTypeFlag.Bin, "Bin"}, 
                {FileTypeFlag.Event, "Event"}, 
                {FileTypeFlag.Log, "Log"},
                {FileTypeFlag.Setup, "Setup"},
                {FileTypeFlag.Other, "Other"},
                };

        public static string GetValue(FileTypeFlag keyValue)
        {
            // Any flag not in the table, such as a combination of flags, maps to "Other".
            return
                DataCollection.Common.HashFileType.Lookup.ContainsKey(keyValue)
                    ? DataCollection.Common.HashFileType.Lookup[keyValue]
                    : "Other";
        }

        public static FileTypeFlag GetKey(string stringValue)
        {
            // Matching is exact and case-sensitive; an unknown name gives default(FileTypeFlag),
            // the enum's zero value, and not necessarily Other.
            return Lookup.Where(pair => pair.Value == stringValue).Select(pair => pair.Key).FirstOrDefault();
        }
    }
}
