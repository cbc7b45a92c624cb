// Stand-in for the Team Foundation client library (Microsoft.TeamFoundation.Client): the servers
// registered in the stand-in store, and their services.
using System;
using System.Linq;
using System.Net;
using System.Xml;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        internal TeamFoundationServer(string name, Uri uri)
        {
            Name = name;
            Uri = uri;
        }

        internal TeamFoundationServer(XmlElement server)
            : this(server.GetAttribute("name"), new Uri(server.GetAttribute("uri")))
        {
        }

        public string Name { get; private set; }

        public Uri Uri { get; private set; }

        /// <summary>
        /// A server that the store does not hold fails here, as an unreachable one would.
        /// </summary>
        public void Authenticate()
        {
            if (StandInStore.FindServer(StandInStore.Load(), Uri.ToString()) == null)
            {
                throw new WebException(string.Format("Unable to connect to the server {0}.", Uri));
            }
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(WorkItemStore))
            {
                return new WorkItemStore(this);
            }

            if (serviceType == typeof(ICommonStructureService))
            {
                return new CommonStructureService(this);
            }

            if (serviceType == typeof(VersionControlServer))
            {
                return new VersionControlServer(this);
            }

            return null;
        }
    }

    public static class RegisteredServers
    {
        public static TeamFoundationServer[] GetServers()
        {
            return StandInStore.Elements(StandInStore.Load().DocumentElement, "Server")
                .Select(server => new TeamFoundationServer(server)).ToArray();
        }
    }

    public static class TeamFoundationServerFactory
    {
        /// <summary>
        /// The library's factory returns one cached server per url; this stub builds a new one on
        /// every call.
        /// </summary>
        public static TeamFoundationServer GetServer(string url)
        {
            XmlElement server = StandInStore.FindServer(StandInStore.Load(), url);

            return server == null ? new TeamFoundationServer(url, new Uri(url)) : new TeamFoundationServer(server);
        }
    }
}
