/*
 * Exposes a settable list of Stencil objects for whatever implements this contract.
 */
using System.Collections.Generic;

namespace Obnorio.Business.Interfaces
{
    public interface IStencilChooser
    {
        IList<Stencil> Stencils { get; set; }
    }
}
