/*
 * The ServerState struct is passed by value, so handlers receive a copy alongside the action.
 */
namespace Domination
{
    public delegate void ServerStateChangedHandler(ServerState server, ServerAction action);
}
