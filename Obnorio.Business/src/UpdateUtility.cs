/*
 * Asks a remote update service whether a newer version exists, sending the installed version and
 * license details in the query string. It returns true only when the service's XML reply says so.
 * Any failure gives false.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using Obnorio.Licensing;

namespace Obnorio.Business
{
    /// <summary>
    /// Describes the UpdateUtility class.
    /// </summary>
    [Serializable]
    public class UpdateUtility
    {
        /// <summary>
        /// Returns <see cref="T:System.bool"/>.
        /// </summary>
        public bool IsUpdateAvailable(ObnorioLicense license, string installedVersion)
        {
            try
            {
                // Without a license no request is made, and the method returns false.
                if (license != null && GetType().Assembly != null && GetType().Assembly.GetName() != null)
                {
                    ///
                    /// create the url to check for updates
                    ///
                    string url =
                        string.Format("http://updates.example/obnorio/CheckForUpdate_v2008.aspx?showXml=1&version={0}&key={1}&installDate={2}&isPermanent={3}",
                                      installedVersion, license.Key, license.InstallDate.Ticks, license.IsPermanent);
                    Uri requestUri = new Uri(url);

                    ///
                    /// create a new web request
                    ///
                    WebRequest request = System.Net.WebRequest.Create(requestUri);
                    // A request that is not HTTP falls through to false.
                    HttpWebRequest webRequest = request as HttpWebRequest;

                    if (webRequest != null)
                    {
                        // wait up to 15 seconds
                        webRequest.Timeout = 15000;

                        string result;

                        // get the response
                        using (HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse)
                        using (StreamReader responseStream = new StreamReader(webResponse.GetResponseStream()))
                        {
                            result = responseStream.ReadToEnd();
                        }

                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null;
                        // With no resolver, the reply is parsed without fetching external
                        // resources.
                        document.LoadXml(result);

                        // Only the exact, case-sensitive value "true" counts. A missing attribute
                        // reads as an empty string and gives false.
                        if (document.DocumentElement.GetAttribute("isUpdateAvailable") == "true")
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // Timeouts, network errors and malformed replies all end here, so callers never
                // see an exception from this check.
                return false;
            }
        }
    }
}
