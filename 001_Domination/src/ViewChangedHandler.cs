/*
 * Parameterless callback type used by the CurrentViewChanged event of IViewManager3.
 */
namespace Domination
{
    public delegate void ViewChangedHandler();
}
