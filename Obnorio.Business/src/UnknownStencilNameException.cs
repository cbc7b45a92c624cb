using System;

namespace Obnorio.Business
{
    /// <summary>
    /// Describes the UnknownStencilNameException class.
    /// </summary>
    [Serializable()]
    public class UnknownStencilNameException : ApplicationException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public UnknownStencilNameException(string message)
            : base (message)
        {
        }            
    }
}
