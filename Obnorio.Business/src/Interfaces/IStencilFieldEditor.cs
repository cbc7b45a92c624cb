/*
 * Settable state for one stencil field: selection flag, names, type, optional list of allowed
 * values with a constraint flag, and the value.
 */
using System.Collections.Generic;

namespace Obnorio.Business.Interfaces
{
    public interface IStencilFieldEditor
    {
        bool IsSelected { get; set; }
        string FieldName { get; set; }
        string ReferenceName { get; set; }
        string FieldType { get; set; }
        IList<string> AvailableValues { get; set; }
        bool IsValueConstrained { get; set; }
        string Value { get; set; }
    }
}
