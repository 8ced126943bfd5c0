/*
 * Joins the program's view models over the laser from LaserRig, with a scripted User answering the
 * dialogs and a dispatcher that runs work inline. Tests queue port names and TYP answers on User
 * before driving Main. They then read back what the dialogs recorded: dialog counts, shown errors,
 * notifications, the blocking notification and the log count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FlareNX.Objects.Base.Errors;
using FlareNXCustomer.Objects;
using FlareNXCustomer.ViewModels;

namespace FlareNX.Tests
{
    /// <summary>
    /// The program's view models joined as App does, over the real laser stack on the simulated
    /// laser. Only the dialogs (a user) and the UI dispatcher are doubles.
    /// </summary>
    public class ProgramRig : LaserRig, IDisposable
    {
        public User User { get; } = new User();
        public MainWindowViewModel Main { get; }

        public ProgramRig()
        {
            // One dispatcher is shared by Main, StatusViewModel and TerminalViewModel, so the UI
            // work of all three runs on the calling thread.
            var dispatcher = new ImmediateDispatcher();
            Main = new MainWindowViewModel(Laser, User, dispatcher, new LaserViewModel(Laser),
                new StatusViewModel(Laser, dispatcher), new TerminalViewModel(Laser, dispatcher));
        }

        public async Task Connect()
        {
            // Queued before Run so a port dialog opened during Run picks "COM1" instead of staying
            // open.
            User.Ports.Enqueue("COM1");
            await Main.ConnectToPort.Run();
        }

        public void Dispose()
        {
            Laser.Stop();
        }

        private class ImmediateDispatcher : IDispatcherWrapper
        {
            public Task Invoke(Action action)
            {
                // Runs the action synchronously before returning, so awaiting Invoke finishes only
                // after the work is done.
                action();
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>
    /// Answers the dialogs as a user would; with no port left to pick, the port dialog stays open.
    /// A TYP answer may be a function, run while the dialog is open.
    /// </summary>
    public class User : INotifier
    {
        public Queue<string> Ports { get; } = new Queue<string>();
        public int PortDialogs;
        public Queue<object> TypAnswers { get; } = new Queue<object>();
        public List<TypParameterViewModel> TypDialogs { get; } = new List<TypParameterViewModel>();
        public List<Error> ShownErrors { get; } = new List<Error>();
        public List<string> Notifications { get; } = new List<string>();
        public NotificationViewModel Blocking;
        /// <summary>
        /// -1 means DisplayWaitingMessages has not run; otherwise it holds the error count from its
        /// last call.
        /// </summary>
        public int LogEntriesShown = -1;

        public async Task<string> SelectPort()
        {
            // Yields first so the caller resumes after an asynchronous break rather than inline.
            await Task.Yield();
            // The counter and the queue change under one lock, so concurrent dialogs each take a
            // distinct port.
            lock (this)
            {
                PortDialogs++;
                if (Ports.Count > 0) return Ports.Dequeue();
            }

            // Nothing ever completes this TaskCompletionSource, so the returned task never
            // finishes and the caller waits as on an open dialog.
            return await new TaskCompletionSource<string>().Task;
        }

        public async Task<object> GetTypParameters(TypParameterViewModel vm)
        {
            await Task.Yield();
            TypDialogs.Add(vm);
            // There is no lock here, and Dequeue throws InvalidOperationException on an empty
            // queue, so a test must queue one answer per expected TYP dialog.
            var answer = TypAnswers.Dequeue();
            // A Func<object> answer is invoked only now, while the caller awaits the dialog,
            // letting a test act mid-dialog and also supply the result.
            return answer is Func<object> answering ? answering() : answer;
        }

        public async Task<bool> InformUserOfError(Error error)
        {
            await Task.Yield();
            lock (ShownErrors) ShownErrors.Add(error);
            return true;
        }

        public async Task NotifyUserSimpleNotification(string message)
        {
            await Task.Yield();
            lock (Notifications) Notifications.Add(message);
        }

        public void ShowBlockingNotification(NotificationViewModel nvm)
        {
            Blocking = nvm;
        }

        public async Task DisplayWaitingMessages(ObservableCollection<Error> errors)
        {
            await Task.Yield();
            LogEntriesShown = errors.Count;
        }

        public bool Saw(string errorText)
        {
            // Matches a substring of each shown error's message, so "timeout" matches "Read
            // timeout on COM1".
            lock (ShownErrors) return ShownErrors.Exists(e => e.Message.Contains(errorText));
        }
    }
}
