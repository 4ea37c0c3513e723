namespace ELDERIA
{
    public interface IHttpClient
    {
        void Abort();
    }

    /// <summary>
    /// Html is 0, so an unset value of this type reads as Html.
    /// </summary>
    internal enum PageContentType
    {
        Html = 0,
        Binary = 1
    }
}
