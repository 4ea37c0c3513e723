/*
 * Handles any thrown object, with an overload that also takes a closeApp flag.
 */
namespace QUALAREN
{
    public interface IExceptionManager
    {
        void Handle(object exceptionObject);

        void Handle(object exceptionObject, bool closeApp);
    }
}
