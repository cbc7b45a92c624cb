using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// A request read from a request file: the command's name less "Command", the ticks that the
    /// response echoes, and the parameters.
    /// </summary>
    public class ObnorioRequest
    {
        public string Command { get; set; }

        public long Ticks { get; set; }

        public string RequestFilePath { get; set; }

        public List<IRequestParameter> Parameters { get; set; }

        /// <summary>
        /// Reads &lt;ObnorioRequest Command="..." Ticks="..."&gt; with its &lt;Parameter Type="..." Value="..." /&gt; children.
        /// </summary>
        public static ObnorioRequest Load(string requestFilePath)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(requestFilePath);

            ObnorioRequest request = new ObnorioRequest();
            request.RequestFilePath = requestFilePath;
            request.Command = document.DocumentElement.GetAttribute("Command");
            request.Ticks = long.Parse(document.DocumentElement.GetAttribute("Ticks"), CultureInfo.InvariantCulture);
            request.Parameters = new List<IRequestParameter>();

            foreach (XmlElement parameter in document.DocumentElement.SelectNodes("Parameter"))
            {
                request.Parameters.Add(new RequestParameter(parameter.GetAttribute("Type"), parameter.GetAttribute("Value")));
            }

            return request;
        }
    }
}
