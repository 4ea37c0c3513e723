/*
 * Abstract base for server list entries. It derives from NSObject so that Cocoa can hold the
 * entries.
 */
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI.DataSource
{
    public abstract class ServerListItem : NSObject
    {
        public abstract string Id { get; }
        public abstract string Title { get; }
        public abstract bool IsSelectable { get; }
        public abstract string FlagIconCode { get; }
    }
}
