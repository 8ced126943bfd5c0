using System.Threading.Tasks;
using System.Windows.Input;
using Solrovio.Software.Utils.WpfHelpers.Commands;

namespace FlareNX.Tests
{
    /// <summary>
    /// Runs a view model's command as a button would, and lets the test await it.
    /// </summary>
    public static class CommandExtensions
    {
        public static Task Run(this ICommand command) => ((AwaitableDelegateCommand)command).ExecuteAsync();

        public static Task Run<T>(this ICommand command, T parameter) => ((AwaitableDelegateCommand<T>)command).ExecuteAsync(parameter);
    }
}
