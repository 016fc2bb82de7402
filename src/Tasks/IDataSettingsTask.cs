/*
 * Reads the measurements queued with AddDataType or AddAllDataTypes and reports each one through
 * OnDataSetting; ClearDataToRequest empties the queue.
 */
using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface IDataSettingsTask : ITormeraCommand
    {
        event EventHandler<DataSettingEventArgs> OnDataSetting;

        /// <summary>
        /// The attribute's true flag makes any use of OnDateTime a compile error; IGetTimeTask is
        /// the named replacement.
        /// </summary>
        [Obsolete("Instead of using the IDataSettingsTask for date " 
                + "/time (which is not compatible with the Sabre), use the " 
                + "IGetTimeTask which is.", true)]
        event EventHandler<DateTimeEventArgs> OnDateTime;

        void AddDataType(ReadDataSetting dataType);
        void AddAllDataTypes();
        void ClearDataToRequest();
    }
}
