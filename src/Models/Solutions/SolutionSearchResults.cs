/*
 * Pairs a search term with its list of solution results; the list reference is kept as given, not
 * copied.
 */
using System.Collections.Generic;

namespace TrackIt.Application.Web.SelfService.Models.Solutions
{
    public class SolutionSearchResults
    {
        public string SearchTerm { get; private set; }

        public List<SolutionDTO> Solutions { get; private set; }

        public SolutionSearchResults(string searchTerm, List<SolutionDTO> solutions)
        {
            SearchTerm = searchTerm;
            Solutions = solutions;
        }
    }
}
