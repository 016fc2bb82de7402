/*
 * Tests the lookups around FileTypeFlag and related helpers. These cover the extension and
 * long-file-name character for each type, the reverse extension lookup, the HashFileType name
 * table and the bearing-to-direction-code lookup. They also cover the resource keys on
 * FileAttributeSelection and the single FileList entry that ResolverDictionary exposes. Each test
 * checks a normal value and also the fallback for combined, zero, unknown or mismatched input.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Tormera.Devices.DataCollection.Common;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class FileTypeAndLookupTests
    {
        [Fact]
        public void FileTypesMapToExtensionsAndFlagCharacters()
        {
            Assert.Equal(".bin", FileTypeFlag.Bin.GetPreferredExtension());
            Assert.Equal('4', FileTypeFlag.Setup.GetFlagCharacterForUseInLongFileName());
            Assert.Equal(FileTypeFlag.PVR, ".PVR".GetFileTypeFromExtension());
            Assert.True(FileTypeFlag.Event.RepresentsSingleFileType());

            // Combined, zero and unknown types fall back.
            var combined = FileTypeFlag.Bin | FileTypeFlag.Log;
            // A combination of flags is not one type, so it has no preferred extension and takes
            // the 'X' flag character.
            Assert.Equal(string.Empty, combined.GetPreferredExtension());
            Assert.Equal('X', combined.GetFlagCharacterForUseInLongFileName());
            Assert.False(combined.RepresentsSingleFileType());
            Assert.False(FileTypeFlag.None.RepresentsSingleFileType());
            Assert.Equal(FileTypeFlag.Other, ".txt".GetFileTypeFromExtension());
        }

        [Fact]
        public void FileTypeNamesLookUpBothWays()
        {
            Assert.Equal("Event", HashFileType.GetValue(FileTypeFlag.Event));
            Assert.Equal(FileTypeFlag.Log, HashFileType.GetKey("Log"));
            Assert.Equal("Other", HashFileType.GetValue(FileTypeFlag.Bin | FileTypeFlag.Log));
            // GetKey matches case exactly, so "log" finds nothing and yields None, while a
            // combined flag reads back as "Other".
            Assert.Equal(FileTypeFlag.None, HashFileType.GetKey("log"));
        }

        [Theory]
        [InlineData(0, "1")]
        [InlineData(45, "2")]
        [InlineData(200, "5")]
        [InlineData(338, "1")]
        [InlineData(360, "X")]
        [InlineData(-1, "X")]
        public void BearingsGiveDirectionCodes(int bearing, string code)
        {
            // The cases trace the edges: 0 and 338 both give "1", 45 gives "2" and 200 gives "5",
            // while 360 and a negative bearing give "X".
            Assert.Equal(code, new TmgDirectionCodeLookup { Direction = bearing }.GetDirectionCode());
        }

        [Fact]
        public void FileAttributeSelectionsNameTheirResourceKeys()
        {
            // Reads the Description attribute off the enum field by reflection. The test expects
            // the resource key to take the form TypeName.Member.
            string KeyOf(FileAttributeSelection s) => typeof(FileAttributeSelection).GetField(s.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
            Assert.Equal("FileAttributeSelection.All", KeyOf(FileAttributeSelection.All));
            Assert.Equal("FileAttributeSelection.New", KeyOf(FileAttributeSelection.New));
        }

        [Fact]
        public void ResolverDictionaryGivesTheFileListOnly()
        {
            var resolver = new ResolverDictionary<string, int>();
            resolver.Add(new KeyValuePair<string, int>("a.bin", 3));

            Assert.Equal(3, resolver.GetValue<Dictionary<string, int>>("FileList")["a.bin"]);
            Assert.Null(resolver.GetValue("Files"));
            // Only the key "FileList" resolves, and only when the dictionary type is asked for;
            // another key or another type yields null.
            Assert.Null(resolver.GetValue<List<int>>("FileList"));

            var replacement = new Dictionary<string, int> { ["b.evt"] = 1 };
            resolver.SetValue("FileList", replacement);
            // A value of the wrong type is ignored, so the replacement dictionary set just before
            // stays in place.
            resolver.SetValue("FileList", new List<int>());
            Assert.Same(replacement, resolver.GetValue("FileList"));
        }
    }
}
