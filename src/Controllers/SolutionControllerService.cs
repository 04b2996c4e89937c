/*
 * Supplies the solution list for a search term, merging help desk solutions with knowledge base
 * articles when the license allows. GetSolutions first asks SessionHelper for a list cached for
 * the same term, so paging reuses a single search. On a miss, FindSolutions starts both searches,
 * polls until they finish or about 30 seconds pass, and aborts any that are still running. It then
 * turns the rows into SolutionDTO items, solutions first and articles after, with articles given
 * ids -1, -2 and so on by position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.SelfService.Models.Solutions;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Core.Search;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.SelfService.Controllers
{
    public class SolutionControllerService : TrackItControllerService
    {
        #region Fields

        private SessionHelper _sessionHelper;

        #endregion Fields

        #region Construction

        public SolutionControllerService(TrackItController controller)
            : base(controller)
        {
            _sessionHelper = new SessionHelper(controller);
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// args[0] must be the search term string. A non-string throws InvalidCastException, and an
        /// empty array throws IndexOutOfRangeException.
        /// </summary>
        public IList GetSolutions(params object[] args)
        {
            var searchTerm = (string)args[0];

            // Note: If we're paging through the result list, we get a cached version of the results.
            var solutions = this._sessionHelper.GetSolutions(searchTerm);
            // Only null counts as a miss. An empty list from a search with no hits is cached too,
            // so that search is not repeated while paging.
            if (solutions == null)
            {
                solutions = FindSolutions(searchTerm);
                _sessionHelper.SetSolutions(searchTerm, solutions);
            }

            return solutions;
        }

        #endregion Public methods

        #region Private methods

        private List<SolutionDTO> FindSolutions(string searchTerm)
        {
            DataTable solutionSearchResults = null;
            DataTable kbSearchResults = null;

            var solutions = new List<SolutionDTO>();

            // Check access rights to knowledge base and solution subscriptions.
            bool isSearchKnowledgeBase;
            using (Licensing licensing = LicensingFactory.GetInstance(DatabaseSession.Credentials))
            {
                License clientLicense = licensing.GetLicense();
                // Knowledge base search needs both license items; if either is missing, only
                // solutions are searched.
                isSearchKnowledgeBase =
                    clientLicense.IsItemLicensed(LicenseItemName.KnowledgeBaseEndUsers)
                        && clientLicense.IsItemLicensed(LicenseItemName.KnowledgeBaseSubscription);
            }

            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(DatabaseSession.Credentials))
            {
                try
                {
                    using (DBSession dbSession = DatabaseSession.Connect())
                    {
                        SearchHandler solutionSearch = helpDesk.SearchSolutions(DatabaseSession, searchTerm);
                        SearchEventHandler solutionSearchCompletedHandler = new SearchEventHandler(solutionSearch);
                        solutionSearch.Search();

                        // Knowledge base search.
                        KnowledgeBaseSearchHandler kbSearch = null;
                        SearchEventHandler kbSearchCompletedHandler = null;
                        if (isSearchKnowledgeBase)
                        {
                            kbSearch = helpDesk.SearchKnowledgeBase(searchTerm, false);
                            kbSearchCompletedHandler = new SearchEventHandler(kbSearch);
                            kbSearch.Search();
                        }

                        // Wait for completion (solution and KB) or do the Timeout (30s).
                        for (int i = 0; (!solutionSearchCompletedHandler.IsCompleted || (isSearchKnowledgeBase && !kbSearchCompletedHandler.IsCompleted)) && i < 30000; i += 100)
                        {
                            SystemUtility.Sleep(100);
                        }

                        // A timed-out solution search yields no rows rather than an error, so
                        // knowledge base results can still come back on their own.
                        if (solutionSearchCompletedHandler.IsCompleted)
                        {
                            var searchResultsDataSet = helpDesk.GetEndUserSolutionSearchResults(DatabaseSession, solutionSearch);
                            solutionSearchResults = searchResultsDataSet.Tables[0];
                        }
                        else
                        {
                            // Cancel the query in case of a timeout.
                            solutionSearch.AbortSearch();
                        }

                        // Knowledge Base search.
                        if (isSearchKnowledgeBase)
                        {
                            if (kbSearchCompletedHandler.IsCompleted)
                            {
                                kbSearchResults = helpDesk.GetKnowledgeBaseSearchResults(kbSearch);
                            }
                            else
                            {
                                // Cancel the query in case of a timeout.
                                kbSearch.AbortSearch();
                            }
                        }
                    }
                }
                finally
                {
                    // Runs after dbSession is disposed and also when a search throws, so the
                    // controller's session is closed in every case.
                    DatabaseSession.Close();
                }
            }

            if (solutionSearchResults != null)
            {
                // Each row becomes a DTO with its SOLUTIONID cast to int and its SUMMARY read as a
                // string through DialectIndependentObject.
                var searchResult = solutionSearchResults.AsEnumerable().Select(r => new SolutionDTO((int)new DialectIndependentObject(r["SOLUTIONID"]), new DialectIndependentObject(r["SUMMARY"]).AsString));
                solutions.AddRange(searchResult);
            }

            if (kbSearchResults != null)
            {
                for (int i = 0; i < kbSearchResults.Rows.Count; i++)
                {
                    var dataRow = kbSearchResults.Rows[i];
                    // Ids count down by row: the first article gets -1 and the third gets -3.
                    // ArticleId holds the knowledge base's own string id.
                    solutions.Add(new SolutionDTO(-i - 1, dataRow.Field<string>("Title"))
                    {
                        ArticleId = dataRow.Field<string>("SolutionId"),
                        ArticleUrl = dataRow.Field<string>("ViewSolutionUrl"),
                        Score = dataRow.Field<float>("ResultScore")
                    });
                }
            }

            return solutions;
        }

        #endregion Private methods
    }
}
