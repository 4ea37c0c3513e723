using System;
using System.Diagnostics.CodeAnalysis;

namespace QUALAREN
{
    /// <summary>
    /// A server provider which is used for splitting servers to groups (such as locations in US, CA, or AU)
    /// </summary>
    public abstract class ServerProviderBase : IServerProvider
    {
        /// <summary>
        /// Id is fixed for the life of the instance. Title can change and raises TitleChanged when
        /// it does.
        /// </summary>
        private readonly string _id;
        
        private string _title;

        /// <summary>Initializes a new instance of the ServerProvider class with the specified id and title.</summary>
        /// <param name="id">The ID of the new instance</param>
        /// <param name="title">The title of the new instance</param>
        public ServerProviderBase(string id, string title)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (title == null)
            {
                throw new ArgumentNullException("title");
            }
            _id = id;
            _title = title;
        }


        /// <summary>Gets the ID of this instance</summary>
        public string Id
        {
            get { return _id; }
        }

        /// <summary>Gets the title of this instance</summary>
        public virtual string Title
        {
            get { return _title; }
            set
            {
                // Ordinal string inequality, so a case-only change still counts as a change and
                // fires the event.
                if (_title != value)
                {
                    _title = value;
                    OnTitleChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler TitleChanged;

        /// <summary>Called when the title of this instance is changed</summary>
        protected void OnTitleChanged(EventArgs args)
        {
            EventHandler handler = TitleChanged;
            if (handler != null)
                handler(this, args);
        }


        /// <summary>
        /// geta a representation of the <see cref="Server"/>.
        /// </summary>
        /// <returns></returns>
        public abstract Server ConnectionInfoGet();
    }
}
