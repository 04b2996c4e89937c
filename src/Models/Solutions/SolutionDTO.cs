/*
 * Holds one search result: an id and summary fixed at construction, an article id and link set
 * afterwards, and a score.
 */
namespace TrackIt.Application.Web.SelfService.Models.Solutions
{
    public class SolutionDTO
    {
        public int SolutionId { get; private set; }

        public string ArticleId { get; set; }

        public string ArticleUrl { get; set; }

        public string Summary { get; private set; }

        public float Score { get; set; }

        public SolutionDTO(int solutionId, string summary)
        {
            SolutionId = solutionId;
            Summary = summary;
            // Score starts at 999999 until a caller assigns one.
            Score = 999999;
        }
    }
}
