/*
 * Callback signature that passes one description string.
 */
namespace Domination
{
    public delegate void UserActionHandler(string description);
}
