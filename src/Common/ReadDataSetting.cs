/*
 * Measurements that a read request can ask for, numbered from one: date and time, three currents,
 * temperature, battery voltage and three ADC inputs.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public enum ReadDataSetting
    {
        DateTime = 1,
        SystemCurrent = 2,
        SolarCurrent = 3,
        ChargerCurrent = 4,
        Temperature = 5,
        BatteryVoltage = 6,
        ADCInput1 = 7,
        ADCInput2 = 8,
        ADCInput3 = 9
    }
}
