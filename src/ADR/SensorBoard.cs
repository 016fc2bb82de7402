/*
 * Defines the stored record of a sensor board, holding its board type and slot, and the
 * FluentNHibernate mapping that persists it with Id as the key.
 */
using FluentNHibernate.Mapping;
using Tormera.Data.Binary;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// A sensor board fitted in an ADR recorder.
    /// </summary>
    public class SensorBoard : ISensorBoard
    {
        public virtual int Id { get; set; }

        public virtual ADRSensorBoardType BoardType { get; set; }

        public virtual int Slot { get; set; }
    }

    public class SensorBoardMap : ClassMap<SensorBoard>
    {
        public SensorBoardMap()
        {
            Id(x => x.Id);
            Map(x => x.BoardType);
            Map(x => x.Slot);
        }
    }
}
