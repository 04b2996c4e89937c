/*
 * Keeps at most one solution search in the user's session under a fixed key. SetSolutions
 * overwrites it, and GetSolutions returns the stored list only for the same search term; otherwise
 * it returns null, which tells the caller to search afresh.
 */
using System.Collections.Generic;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.SelfService.Models.Solutions;

namespace TrackIt.Application.Web.SelfService.Controllers
{
	public class SessionHelper : SessionHelperBase
	{
		private const string SolutionSearchResultsSessionKey = "__SolutionSearchResults__";

		public SessionHelper(TrackItController controller)
			: base(controller)
		{
		}

		internal List<SolutionDTO> GetSolutions(string searchTerm)
		{
			var savedSolutions = (SolutionSearchResults)this.Session[SolutionSearchResultsSessionKey];
			// != compares ordinally, so "Printer" misses a cache saved for "printer".
			if (savedSolutions == null || savedSolutions.SearchTerm != searchTerm)
				return null;

			return savedSolutions.Solutions;
		}

		internal void SetSolutions(string searchTerm, List<SolutionDTO> solutions)
		{
			var solutionsSearchResults = new SolutionSearchResults(searchTerm, solutions);
			this.Session[SolutionSearchResultsSessionKey] = solutionsSearchResults;
		}
	}
}
