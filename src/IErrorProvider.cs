namespace OStudioFramework
{
    /// <summary>
    /// An element that can report the last error, such as the warnings of its loading.
    /// </summary>
    public interface IErrorProvider
    {
        bool HasError { get; }
        string LastError { get; }
    }
}
