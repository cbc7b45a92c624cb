namespace Obnorio.UI.Interfaces
{
    /// <summary>
    /// Represents a parameter from a command request.
    /// </summary>
    public interface IRequestParameter
    {
        /// <summary>
        /// Gets or sets the type of the parameter.
        /// </summary>
        /// <value>The type of the parameter.</value>
        string ParameterType { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        string Value { get; set; }
    }
}
