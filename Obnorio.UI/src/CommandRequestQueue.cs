using System.Collections.Generic;
using System.IO;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// Request files in the order they arrived; each is read once and then deleted. Files are
    /// queued from the watcher's thread and dequeued on the UI thread.
    /// </summary>
    public class CommandRequestQueue : ICommandRequestQueue
    {
        private readonly Queue<string> m_filenames = new Queue<string>();

        public void QueueRequest(string filename)
        {
            lock (m_filenames)
            {
                m_filenames.Enqueue(filename);
            }
        }

        public ObnorioRequest DequeueRequest()
        {
            string filename;

            lock (m_filenames)
            {
                filename = m_filenames.Dequeue();
            }

            ObnorioRequest request = ObnorioRequest.Load(filename);
            File.Delete(filename);

            return request;
        }

        public int Count
        {
            get
            {
                lock (m_filenames)
                {
                    return m_filenames.Count;
                }
            }
        }
    }
}
