/*
 * Holds one bit of a device status word. SetValue stores the bit, and after Observe(x) it raises
 * ValueChanged only when the bit changes to x.
 */
using System;
using System.Linq;

namespace FlareNX.Objects.Base.Laser
{
    public class StatusValue
    {
        private bool   _observing;
        private bool   _observedStatus;

        public           string Description { get; set; }

        public bool Flag { get; set; }

        public string Mask
        {
            // Empty when StatusRequests.BitWithMask has no entry for Position.
            get => StatusRequests.BitWithMask.FirstOrDefault(p => p.Key == Position).Value ?? string.Empty;
        }

        public int Position{ get; set; }

        public event EventHandler<bool> ValueChanged;

        public void SetValue(bool val)
        {
            // Setting Flag directly bypasses this check and never raises the event.
            if ( _observing && _observedStatus == val && val != Flag ) ValueChanged?.Invoke(this, val);
            Flag = val;
        }

        public void Observe( bool status )
        {
            _observing       = true;
            _observedStatus = status;
        }
    }
}
