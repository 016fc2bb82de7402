/*
 * Converts a bearing in degrees to a sector code "1"–"8", or "X" when the value is outside 0–359,
 * as with the default of -1.
 */
using System.Globalization;

namespace Tormera.Devices.DataCollection.Common
{
    public class TmgDirectionCodeLookup : IDirectionCodeLookup
    {
        private int _direction;

        public TmgDirectionCodeLookup() : this(-1)
        {
        }

        public TmgDirectionCodeLookup(int direction)
        {
            _direction = direction;
        }

        public string GetDirectionCode()
        {
            var directionCode = "X";
            if (_direction >= 0 && _direction <= 359)
            {
                // Adding 22 centres each 45-degree sector on a compass point. E.g. 0→22/45=0→"1",
                // 23→45/45=1→"2", 200→222/45=4→"5", and 338→360%360=0→"1".
                directionCode = (((_direction + 22) % 360 / 45) + 1).ToString(CultureInfo.InvariantCulture);
            }
            return directionCode;
        }

        public int Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }
    }
}
