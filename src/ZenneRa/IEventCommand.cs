/*
 * Extends ICommand with a read-only event name alongside Execute and CanExecute.
 */
namespace CameraEnhanced.ZenneRa
{
    using System.Windows.Input;

    public interface IEventCommand : ICommand
    {
        string EventName { get; }
    }
}
