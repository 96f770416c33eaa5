/*
 * Items arrive through a non-generic IEnumerator, so handlers must cast each one.
 */
using System.Collections;

namespace Domination
{
    public delegate void UserEventsRecievedHandler(HOST server, IEnumerator enumerator);
}
