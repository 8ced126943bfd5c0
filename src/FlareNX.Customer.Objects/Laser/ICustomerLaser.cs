/*
 * Defines the customer laser contract on top of ILaser, with three callback delegates its methods
 * take: an async confirmation, a completion flag and an async receiver of the TYP pair. The
 * implementation calls these from inside managed tasks instead of returning values.
 */
using FlareNX.Objects.Base.Contracts;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FlareNX.Customer.Objects.Laser
{
    public delegate Task ConfirmSuccessAsync();
    public delegate void InvokeWhenComplete(bool success);
    public delegate Task TypParametersAsyncCallBack(KeyValuePair<double, int> parameters);

    public interface ICustomerLaser : ILaser
    {
        Task SetTYP(string par1, string par2, CancellationToken token, ConfirmSuccessAsync confirm);
        Task GetTypParameters(CancellationToken token, TypParametersAsyncCallBack responseCallBack);
        void StartStatusUpdates(CancellationToken token, GetStatusUpdates onUpdates);
        Task ResetLaser(InvokeWhenComplete confirm, CancellationToken token);

        event EventHandler<bool> InterlockValueUpdated;
        void ObserveInterlock(bool status);
        Task ResetInterlock(CancellationToken token);
        bool Ready { get; }
    }
}
