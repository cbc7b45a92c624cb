// Stand-in for the update server that UpdateUtility.IsUpdateAvailable asks. It listens on
// 127.0.0.1 only and is reached as a proxy: the check's fixed address stays as it is, and the
// request names it in full. It answers isUpdateAvailable="true" when the version asked is older
// than the newest version it was started with.
//   UpdateServer.exe <newest version> <port>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Obnorio.StandIn
{
    public class UpdateServer : IDisposable
    {
        private readonly TcpListener m_listener;
        private readonly Version m_newestVersion;

        public UpdateServer(Version newestVersion, int port)
        {
            m_newestVersion = newestVersion;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The proxy address for the update check, such as http://127.0.0.1:8099/.
        /// </summary>
        public Uri Address
        {
            get { return new Uri("http://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port + "/"); }
        }

        public static void Main(string[] args)
        {
            using (UpdateServer server = new UpdateServer(new Version(args[0]), int.Parse(args[1])))
            {
                Console.WriteLine("Update server stand-in at {0}, newest version {1}", server.Address, args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    {
                        try
                        {
                            Answer(client.GetStream());
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Answer(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            StreamWriter writer = new StreamWriter(stream);
            string requestLine = reader.ReadLine() ?? string.Empty;

            while (string.IsNullOrEmpty(reader.ReadLine()) == false)
            {
            }

            Match version = Regex.Match(requestLine, @"[?&]version=([0-9]+(\.[0-9]+)+)");
            string body = string.Format("<update isUpdateAvailable=\"{0}\" />",
                version.Success && new Version(version.Groups[1].Value) < m_newestVersion ? "true" : "false");

            writer.Write("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n{1}",
                body.Length, body);
            writer.Flush();
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }
}
