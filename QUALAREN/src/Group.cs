/*
 * Server group whose member list is replaced wholesale on each server-list change. It can
 * recompute its title at the same moment, and it never shows a flag icon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELDERIA;
namespace QUALAREN {
    public class Group : GroupBase {
        protected Func<String> _titleGenerator;

        public Group(String title) : this(title, null)
        {
        }

        /// <summary>
        /// titleGenerator may be null, in which case the title given here is kept for good.
        /// </summary>
        public Group(String title, Func<String> titleGenerator) : base(title, title)
        {
            _titleGenerator = titleGenerator;
        }

        public override String FlagIconCode
        {
            get { return null; }
        }

        public override void ServerListChange(IEnumerable<Server> servers)
        {
            if (_titleGenerator != null)
                Title = _titleGenerator();

            Servers = servers.Cast<ServerBase>().ToReadOnly();
        }

        public override ReadOnlyCollection<ServerBase> ServerAllGet()
        {
            return Servers.ToReadOnly();
        }
    }
}
