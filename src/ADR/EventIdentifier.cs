/*
 * Numbers the event kinds the recorder can log: RT1 to RT4 on and off changes, plus clock, date,
 * USB cable, recording, erase, GPS, battery and serial number events.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public enum EventIdentifier
    {
        eRtcTick = 0,
        /// <summary>
        /// RT1on to RT4on are 1 to 4 and the off events are 5 to 8, so each off value is its on
        /// value plus four.
        /// </summary>
        RT1on = 1, 
        RT2on = 2, 
        RT3on = 3, 
        RT4on = 4, 
        RT1off = 5, 
        RT2off = 6, 
        RT3off = 7, 
        RT4off = 8, 
        eEvtSecsInDay = 9, 
        eEvtDate = 10, 
        eEvtChgTime = 11, 
        eEvtReset = 12, 
        eUsbCableIn = 13, 
        eUsbCableOut = 14, 
        eUsbCableTO = 15, 
        eEvtStrtRec = 16, 
        eEvtQuitRec = 17, 
        eEvtDfu = 18, 
        eEvtFlushBufs = 19, 
        eEvtEraseAll = 20, 
        eEvtEraseSect = 21, 
        eEvtEraseFilEvt = 22, 
        eEvtEraseFilLog = 23, 
        eEvtEraseAllFilEvt = 24, 
        eEvtEraseAllFilLog = 25, 
        eEvtMemFull = 26, 
        eEvtGpsLat = 27, 
        eEvtGpsLong = 28, 
        eEvtGpsSetTime = 29, 
        eEvtBatteryVoltage = 30, 
        eEvtPgmSN = 31, 
        eEvtSN = 32, 
        eEvtDoReset = 33 ,
        /// <summary>
        /// eMaxNumSabreEvts comes one past the last real event, so its value of 34 equals the
        /// number of event kinds before it.
        /// </summary>
        eMaxNumSabreEvts = 34
    }
}
