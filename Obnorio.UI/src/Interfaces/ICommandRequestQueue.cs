/*
 * Queues requests by file name; dequeues them as ObnorioRequest objects.
 */
namespace Obnorio.UI.Interfaces
{
    public interface ICommandRequestQueue
    {
        void QueueRequest(string filename);

        ObnorioRequest DequeueRequest();

        int Count { get; }
    }
}
