namespace OStudioFramework
{
    /// <summary>
    /// An element of the solution tree that holds solution items (the solution, a folder).
    /// </summary>
    public interface ISolutionItemsProvider
    {
        OStudioSolutionItems SolutionItems { get; }
    }
}
