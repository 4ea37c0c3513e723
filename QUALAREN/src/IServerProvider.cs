/*
 * A titled server source: a settable title with a change event, and ConnectionInfoGet returning a
 * Server.
 */
using System;

namespace QUALAREN
{
    public interface IServerProvider
    {
        string Id { get; }

        string Title { get; set; }

        Server ConnectionInfoGet();

        event EventHandler TitleChanged;
    }
}
