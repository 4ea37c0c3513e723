/*
 * Codes a dialog returns; explicit values pin each code's integer, with None as zero.
 */
namespace GARVELIN
{
    public enum DialogResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }
}
