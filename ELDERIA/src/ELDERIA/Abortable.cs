/*
 * Contracts for objects that can be aborted and for collections that track them; HttpClient adds
 * itself to one while it fetches.
 */
namespace ELDERIA
{
    public interface IAbortable
    {
        void Abort();
    }

    public interface IAbortableCollection
    {
        void Add(IAbortable instance);
        void Remove(IAbortable instance);
    }
}
