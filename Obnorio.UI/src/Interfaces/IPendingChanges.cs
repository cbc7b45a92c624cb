/*
 * Carries local paths to query, the changes found for them, and a confirmation flag, message and
 * callback.
 */
using System.Collections.Generic;

namespace Obnorio.UI.Interfaces
{
    public interface IPendingChanges
    {
        List<string> LocalPathsToQuery { get; set; }

        List<IPendingChangeInfo> Changes { get; set; }

        bool ConfirmOperation { get; set; }

        string ConfirmMessage { get; set; }

        ConfirmedCommand CommandToRunIfOperationIsConfirmed { get; set; }
    }
}
