/*
 * Settable server name plus a server list shaped like TfsUtility.GetTeamServers output, URI to
 * display name.
 */
using System.Collections.Generic;

namespace Obnorio.Business.Interfaces
{
    public interface ITfsServerChooser
    {
        string ServerName { get; set; }
        IList<KeyValuePair<string, string>> Servers { get; set; }
    }
}
