using System;
using System.Data;
using System.Threading;

namespace TrackIt.Core.Search
{
    /// <summary>
    /// A search that runs on its own thread; Completed is raised when it ends, whether it found
    /// its results or failed.
    /// </summary>
    public class SearchHandler
    {
        private readonly Func<DataTable> _search;
        private Thread _thread;
        private DataTable _results;
        private Exception _error;

        public SearchHandler(Func<DataTable> search)
        {
            _search = search;
        }

        public event EventHandler Completed;

        /// <summary>
        /// Throws the search's failure, if it failed.
        /// </summary>
        public DataTable Results
        {
            get
            {
                if (_error != null)
                {
                    throw new InvalidOperationException("The search failed.", _error);
                }
                return _results;
            }
        }

        public void Search()
        {
            _thread = new Thread(() =>
            {
                try
                {
                    _results = _search();
                }
                catch (Exception exception)
                {
                    _error = exception;
                }
                Completed(this, EventArgs.Empty);
            });
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void AbortSearch()
        {
            _thread.Abort();
        }
    }
}
