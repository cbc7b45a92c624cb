/*
 * A runnable command carrying a settable ObnorioRequest it acts on.
 */
namespace Obnorio.UI.Interfaces
{
    public interface IObnorioCommand
	{
        void Run();

        ObnorioRequest Request { get; set; }              
	}
}
