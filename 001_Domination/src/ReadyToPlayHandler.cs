/*
 * Callback signature that carries a single boolean ready flag.
 */
namespace Domination
{
    public delegate void ReadyToPlayHandler(bool ready);
}
