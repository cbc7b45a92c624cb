namespace Obnorio.Business
{
    using System;

    /// <summary>
    /// Describes the DuplicateStencilNameException class.
    /// </summary>
    [Serializable()]
    public class DuplicateStencilNameException : ApplicationException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public DuplicateStencilNameException(string message)
            : base (message)
        {
        }            
    }
}
