/*
 * Callback given pending changes and whether the user confirmed them.
 */
namespace Obnorio.UI.Interfaces
{
    public delegate void ConfirmedCommand(IPendingChanges changes, 
        bool confirmed);
}
