using Obnorio.UI.Interfaces;

namespace Obnorio.UI
{
    /// <summary>
    /// One Parameter element of a request file.
    /// </summary>
    public class RequestParameter : IRequestParameter
    {
        public RequestParameter(string parameterType, string value)
        {
            ParameterType = parameterType;
            Value = value;
        }

        public string ParameterType { get; set; }

        public string Value { get; set; }
    }
}
