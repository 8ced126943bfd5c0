using System.Collections.Generic;
using System.Linq;

namespace FlareNX.Objects.Base.Laser
{
    /// <summary>
    /// One status word of the laser, read with GetStatusCmd, and its bits.
    /// </summary>
    public class LaserStatus
    {
        public StatusType StatusType { get; set; }

        public string GetStatusCmd { get; set; }

        public List<StatusValue> StatusValues { get; set; } = new List<StatusValue>();

        public StatusValue GetStatusFromPosition(int pos)
        {
            return StatusValues.FirstOrDefault(v => v.Position == pos);
        }

        /// <summary>
        /// Sets each bit from the word read; bit N is set when the word has 1 &lt;&lt; N set.
        /// </summary>
        public void UpdateStatusValues(long word)
        {
            foreach (var value in StatusValues)
            {
                value.SetValue((word & (1L << value.Position)) != 0);
            }
        }

        public void ResetAllValues()
        {
            foreach (var value in StatusValues)
            {
                value.Flag = false;
            }
        }
    }
}
