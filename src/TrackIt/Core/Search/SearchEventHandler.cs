namespace TrackIt.Core.Search
{
    /// <summary>
    /// Watches a search for its end.
    /// </summary>
    public class SearchEventHandler
    {
        public SearchEventHandler(SearchHandler search)
        {
            search.Completed += (sender, arguments) => IsCompleted = true;
        }

        public bool IsCompleted { get; private set; }
    }
}
