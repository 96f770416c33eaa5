/*
 * Parameterless callback signature with no parameters or result.
 */
namespace Domination
{
    public delegate void StartServiceThreadsHandler();
}
