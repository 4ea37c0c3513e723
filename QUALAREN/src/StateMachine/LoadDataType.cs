/*
 * Kinds of data load; starting at 1 leaves zero matching neither member.
 */
namespace QUALAREN.StateMachine
{
    public enum LoadDataType
    {
        Initialization = 1,
        LoadBalancing = 2
    }
}
