using System.Collections.Generic;
using System.Linq;

namespace FlareNX.Objects.Base.Laser
{
    /// <summary>
    /// The status words the laser is polled for, each with its 32 bits.
    /// </summary>
    public static class StatusRequests
    {
        private const int BitsPerWord = 32;

        /// <summary>
        /// The mask of each bit position, e.g. 19 gives 0x00080000.
        /// </summary>
        public static readonly Dictionary<int, string> BitWithMask =
            Enumerable.Range(0, BitsPerWord).ToDictionary(n => n, n => "0x" + (1u << n).ToString("X8"));

        private static readonly Dictionary<(StatusType, int), string> KnownBits = new Dictionary<(StatusType, int), string>
        {
            { (StatusType.HeadStatus, 1), "Warming up" },
            { (StatusType.ControllerFault, 19), "Interlock open" },
        };

        /// <summary>
        /// A new list on every read, so each laser keeps its own status values.
        /// </summary>
        public static List<LaserStatus> AllStatuses => new List<LaserStatus>
        {
            Create(StatusType.HeadStatus, "HEAD:STAT"),
            Create(StatusType.HeadFault, "HEAD:FAULT"),
            Create(StatusType.ControllerStatus, "SYST:STAT"),
            Create(StatusType.ControllerFault, "SYST:FAULT"),
        };

        private static LaserStatus Create(StatusType type, string cmd)
        {
            return new LaserStatus
            {
                StatusType = type,
                GetStatusCmd = cmd,
                StatusValues = Enumerable.Range(0, BitsPerWord).Select(n => new StatusValue
                {
                    Position = n,
                    Description = KnownBits.TryGetValue((type, n), out var text) ? text : $"{type} bit {n}"
                }).ToList()
            };
        }
    }
}
