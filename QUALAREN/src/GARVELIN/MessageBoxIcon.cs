/*
 * Icons a message box can show, numbered from zero in order.
 */
namespace GARVELIN
{
    public enum MessageBoxIcon
    {
        None, Error, Hand, Stop, Question, Exclamation, Warning, Information, Asterisk
    }
}
