/*
 * Empty class with only a parameterless constructor and no state.
 */
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class SpecialGroup
    {
        public SpecialGroup()
        {
        }
    }
}
