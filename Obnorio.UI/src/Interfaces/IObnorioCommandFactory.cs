/*
 * Maps an ObnorioRequest to the IObnorioCommand that will handle it.
 */
using Obnorio.UI.Commands;
using Microsoft.Win32;

namespace Obnorio.UI.Interfaces
{
    public interface IObnorioCommandFactory
	{
        IObnorioCommand GetCommand(ObnorioRequest request);
	}
}
