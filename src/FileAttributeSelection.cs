/*
 * Lists the two file-collection choices, all files or new ones, each with a Description string.
 */
using System.ComponentModel;
using Tormera.Common;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection
{
    public enum FileAttributeSelection
    {
        [Description("FileAttributeSelection.All")]
        All,

        [Description("FileAttributeSelection.New")]
        New
    }
}
