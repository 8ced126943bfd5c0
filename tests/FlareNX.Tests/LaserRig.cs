/*
 * Builds one laser object over a SimulatedLaser, collects every error it raises into Errors, and
 * gives tests a command counter and a polling wait. Both the error handler and CountReceived take
 * a lock, because errors and received commands are written while tests read them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using FlareNX.Customer.Objects.Laser;
using FlareNX.Objects.Base.Errors;
using FlareNX.Objects.Base.Laser;
using FlareNX.Stubs;

namespace FlareNX.Tests
{
    /// <summary>
    /// The real laser stack (FlareNXCustomer, FlareNXLaserCom, FlareNXUpdateManager) joined as
    /// the program joins it, on the simulated laser.
    /// </summary>
    public class LaserRig
    {
        public SimulatedLaser Device { get; } = new SimulatedLaser();
        public FlareNX.Customer.Objects.Laser.FlareNXCustomer Laser { get; }
        public List<ErrorOccuredEventArgs> Errors { get; } = new List<ErrorOccuredEventArgs>();

        public LaserRig()
        {
            Laser = new FlareNX.Customer.Objects.Laser.FlareNXCustomer(new FlareNXLaserCom(Device), new FlareNXUpdateManager());
            Laser.OnErrorOccurred += (_, e) => { lock (Errors) Errors.Add(e); };
        }

        public int CountReceived(string command)
        {
            // Counts exact matches only, so TYP a|b is not counted under TYP.
            lock (Device) return Device.Received.FindAll(c => c == command).Count;
        }

        public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked every 20 ms, and after timeoutMs (8 s by default) the
                // wait throws, so an unmet condition fails the test instead of hanging it.
                if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("Condition not reached");
                await Task.Delay(20);
            }
        }
    }
}
