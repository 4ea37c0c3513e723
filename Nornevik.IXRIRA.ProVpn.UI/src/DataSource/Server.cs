/*
 * Wraps a QUALAREN.ServerBase as a selectable ServerListItem for the server list, passing Id,
 * Title and FlagIconCode through to the wrapped server and adding filter words and a visibility
 * flag for list filtering.
 */
using System;
using System.Collections.ObjectModel;
using ELDERIA;

namespace Nornevik.IXRIRA.ProVpn.UI.DataSource
{
    public class Server
        :
            ServerListItem
    {
        #region Fields

        /// <summary>
        /// Required and checked in the constructor, so every property getter can dereference it
        /// without a null check.
        /// </summary>
        private readonly QUALAREN.ServerBase _server;
        private readonly ReadOnlyCollection<string> _filterWords;

        #endregion

        public Server(QUALAREN.ServerBase server)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            _server = server;

            // Filter words are computed once from the title at construction; FilterWords returns
            // this cached collection, so a later title change on the wrapped server does not
            // update them.
            _filterWords = StringHelper.FilterWordsGet(server.Title);
        }

        #region Properties

        public override string Id
        {
            get
            {
                return _server.Id;
            }
        }

        public override string Title
        {
            get
            {
                return _server.Title;
            }
        }

        public override string FlagIconCode
        {
            get
            {
                return _server.FlagIconCode;
            }
        }

        public override bool IsSelectable
        {
            get
            {
                return true;
            }
        }

        public ReadOnlyCollection<string> FilterWords
        {
            get
            {
                return _filterWords;
            }
        }

        /// <summary>
        /// Plain auto-property that starts false; nothing in this class sets it.
        /// </summary>
        public bool IsVisible { get; set; }

        #endregion
    }
}
