using Obnorio.UI.Commands;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// Maps a request's command name to its command; an unknown name is told to the user and the
    /// request is dropped.
    /// </summary>
    public class ObnorioCommandFactory : IObnorioCommandFactory
    {
        private readonly IObnorioUI m_ui;

        public ObnorioCommandFactory(IObnorioUI ui)
        {
            m_ui = ui;
        }

        public IObnorioCommand GetCommand(ObnorioRequest request)
        {
            switch (request.Command)
            {
                case "QueryDirectoryStatus":
                    return new QueryDirectoryStatusCommand(request, m_ui);
                case "UndoChanges":
                    return new UndoChangesCommand(request, m_ui);
                default:
                    m_ui.ShowMessage(request, "Unknown Command", string.Format("Unknown command ({0}).", request.Command));
                    return null;
            }
        }
    }
}
