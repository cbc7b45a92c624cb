/*
 * Read-only flags for whether command start and completion are shown.
 */
namespace Obnorio.UI.Interfaces
{
    public interface IObnorioPreferences
    {
        bool ShowCommandStarting { get; }

        bool ShowCommandCompleted { get; }
    }
}
