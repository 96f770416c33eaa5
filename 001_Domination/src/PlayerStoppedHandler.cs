/*
 * Parameterless callback signature that returns nothing.
 */
namespace Domination
{
    public delegate void PlayerStoppedHandler();
}
