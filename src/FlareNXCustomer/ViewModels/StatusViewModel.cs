using FlareNX.Customer.Objects.Laser;
using FlareNX.Objects.Base.Contracts;
using FlareNX.Objects.Base.Laser;
using FlareNXCustomer.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// <see cref="ViewModelBaseExtension"/> in charge of Updating the Warnings and Statuses.
    /// on<see cref="ICustomerLaser.OnConnect"/> and before disposal <see cref="ICustomerLaser.OnDisconnect"/> it should be Reset.
    /// </summary>
    public class StatusViewModel : ViewModelBaseExtension
    {
        #region members

        /// <summary>
        /// Current represented <see cref="LaserStatus"/>es
        /// </summary>
        public ObservableCollection<LaserStatus> CurrentStatuses
        {
            get => GetPropertyValue<ObservableCollection<LaserStatus>>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Laser 
        /// </summary>
        public ICustomerLaser Laser
        {
            get => GetPropertyValue<ICustomerLaser>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Callback that provides the update
        /// </summary>
        private readonly GetStatusUpdates _statusUpdates;
        /// <summary>
        /// Dispatcher wrapped to run asynchronous code and make them class (thus "dispatch" to the main UI thread)
        /// </summary>
        private readonly IDispatcherWrapper _dispatcher;
        #endregion members

        /// <summary>
        /// A <see cref="StatusViewModel"/> for <see cref="StatusView"/>
        /// </summary>
        /// <param name="laser"><see cref="ICustomerLaser"/> laser to use</param>
        /// <param name="dispatcher"><see cref="IDispatcherWrapper"/> to use</param>
        public StatusViewModel(ICustomerLaser laser, IDispatcherWrapper dispatcher)
        {
            Laser = laser;
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            CurrentStatuses = new ObservableCollection<LaserStatus>();
            Token = new System.Threading.CancellationTokenSource();

            _statusUpdates = new GetStatusUpdates(UpdateStatuses);
            // Disconnect replaces the collection on the UI thread so no stale flags stay visible.
            laser.OnDisconnect += (_, _) => _dispatcher.Invoke(() => CurrentStatuses = new ObservableCollection<LaserStatus>());
        }

        public override void OnConnectSync()
        {
            // Status updates come back through the callback set up in the constructor.
            Laser.StartStatusUpdates(Token.Token, _statusUpdates);
        }

        /// <summary>
        /// Update the Statuses ->  only those that have a true flag
        /// </summary>
        /// <param name="updates"></param>
        private void UpdateStatuses(List<LaserStatus> updates)
        {
            try
            {
                var result = new ObservableCollection<LaserStatus>();

                // only get those values that are true
                foreach (var status in updates)
                {
                    // Only flags that are set remain; a status with none set is left out entirely.
                    var filtered = status.StatusValues.Where(v => v.Flag)?.ToList();

                    if (filtered.Any())
                        result.Add(new LaserStatus
                        {
                            GetStatusCmd = status.GetStatusCmd,
                            StatusValues = filtered
                        });
                }

                // A new collection is swapped in on the UI thread instead of editing the bound
                // collection from the callback thread.
                _dispatcher.Invoke(() => CurrentStatuses = result);

            }
            catch (Exception e)
            {
                HandleException(e, nameof(UpdateStatuses));
            }
        }

    }
}
