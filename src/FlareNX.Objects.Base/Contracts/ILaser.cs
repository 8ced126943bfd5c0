/*
 * Contract for one laser. It covers the connection lifecycle (Connect, Disconnect, ShutDown) with
 * its events, and cached readings such as pulse mode, count, frequency, counter, serial numbers
 * and firmware versions. Task-based operations take a CancellationToken and query or change those
 * values on the device, and some return data through delegate callbacks. Lower-level command
 * traffic goes through the exposed ILaserCom.
 */
using FlareNX.Objects.Base.Errors;
using FlareNX.Objects.Base.Laser;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FlareNX.Objects.Base.Contracts
{
    public interface ILaser
    {
        bool Connected { get; }

        event EventHandler OnDisconnect;

        event EventHandler OnConnect;

        event EventHandler<ErrorOccuredEventArgs> OnErrorOccurred;

        List<LaserStatus> Statuses { get; }

        Task RequestStatusUpdates(CancellationToken token, GetStatusUpdates updates);

        ILaserCom LaserCom { get; }

        SwitchState CurrentLightState { get; }

        PulseMode PulseMode { get; }

        int PulseCount { get; }

        bool Handshake { get; }

        /// <summary>
        /// PulseCounter is a double and PulseCount is an int; they are separate members, with
        /// separate update methods.
        /// </summary>
        double PulseCounter { get; }

        int PulseFrequency { get; }

        string SerialHead { get; }
        string SerialController { get; }
        string FirmwareHead { get; }
        string FirmwareController { get; }

        Task SetUp(CancellationToken token);

        void Stop();

        /// <summary>
        /// Updates pulse counter
        /// </summary>
        Task UpdatePulseCounter(CancellationToken token);

        Task SetPulseCount(int newValue, CancellationToken token);
        Task UpdatePulseCount(CancellationToken token);
        Task SwitchLightState(CancellationToken token);
        Task SetPulseFrequency(int freq, CancellationToken token);
        Task SetPulseMode(PulseMode mode, CancellationToken token);
        /// <summary>
        /// The parameter has the same name as its delegate type, GetStartUpValues, and as this
        /// method.
        /// </summary>
        Task GetStartUpValues(GetStartUpValues getStartUp, CancellationToken token);
        Task GetDynamicValues(CancellationToken token);
        Task SendSingleCommandWithResponse(string cmd, CancellationToken token, GetLaserResponse response);
        /// <summary>
        /// Connect and Disconnect are synchronous, unlike the Task-based device operations; Connect
        /// reports success as a bool.
        /// </summary>
        bool Connect(string comName);
        void Disconnect();
        Task ShutDown();
        void ResetValues();
    }
}
