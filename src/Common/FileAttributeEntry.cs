namespace Tormera.Devices.DataCollection.Common
{
    /// <summary>
    /// A file whose attributes are to be changed: those in AttributesSet are set and those in
    /// AttributesCleared cleared.
    /// </summary>
    public class FileAttributeEntry
    {
        public FileAttributeEntry(IDirectoryEntryEventArgs file, FileAttribute attributesSet, FileAttribute attributesCleared)
        {
            File = file;
            AttributesSet = attributesSet;
            AttributesCleared = attributesCleared;
        }

        public IDirectoryEntryEventArgs File { get; private set; }
        public FileAttribute AttributesSet { get; private set; }
        public FileAttribute AttributesCleared { get; private set; }
    }

    /// <summary>
    /// How a file type is named and recognised: its extension and the character that stands for
    /// it in a long file name.
    /// </summary>
    public class FileTypeInformation
    {
        public FileTypeInformation(FileTypeFlag fileTypeFlag, string defaultExtension, char flagCharacter)
        {
            FileTypeFlag = fileTypeFlag;
            DefaultExtension = defaultExtension;
            FlagCharacter = flagCharacter;
        }

        public FileTypeFlag FileTypeFlag { get; private set; }
        public string DefaultExtension { get; private set; }
        public char FlagCharacter { get; private set; }
    }
}
