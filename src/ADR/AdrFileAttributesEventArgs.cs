/*
 * Carries a com id and a file's new attribute flags, both fixed at construction.
 */
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public class AdrFileAttributesEventArgs : AdrBaseEventArgs
    {
        private readonly FileAttribute _mEAttribs;

        public AdrFileAttributesEventArgs(long comId, FileAttribute flagsSet)
        {
            ComId = comId;
            _mEAttribs = flagsSet;
        }

        public FileAttribute NewFileAttributes => _mEAttribs;
    }
}
