/*
 * Button sets a message box can show, numbered from zero in order.
 */
namespace GARVELIN
{
    public enum MessageBoxButtons
    {
        OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel
    }
}
