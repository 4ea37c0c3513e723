/*
 * An item with a string id and a settable selection flag.
 */
namespace QUALAREN
{
    public interface ISelectable
    {
        string Id { get; }

        bool IsSelected { get; set; }
    }
}
