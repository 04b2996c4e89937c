// Stand-in for the knowledge-base subscription search, which can't be had here: it searches the
// small local article file that the KnowledgeBaseArticlesFile setting names, one article a line:
// id, title, address and text, separated by tabs.
using System;
using System.Data;
using System.IO;
using System.Linq;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Search
{
    public class KnowledgeBaseSearchHandler : SearchHandler
    {
        /// <summary>
        /// An article's score is the share of the term's words that its title or text holds; with
        /// matchWholeTerm, only articles that hold the whole term are found.
        /// </summary>
        public KnowledgeBaseSearchHandler(string searchTerm, bool matchWholeTerm)
            : base(() => FindArticles(searchTerm, matchWholeTerm))
        {
        }

        private static DataTable FindArticles(string searchTerm, bool matchWholeTerm)
        {
            var articles = new DataTable();
            articles.Columns.Add("SolutionId", typeof(string));
            articles.Columns.Add("Title", typeof(string));
            articles.Columns.Add("ViewSolutionUrl", typeof(string));
            articles.Columns.Add("ResultScore", typeof(float));
            string[] words = searchTerm.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string[] article in File.ReadAllLines(ApplicationPath.FromSetting("KnowledgeBaseArticlesFile")).Select(line => line.Split('\t')))
            {
                string content = article[1] + " " + article[3];
                float score = matchWholeTerm
                    ? (content.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 ? 1 : 0)
                    : (float)words.Count(word => content.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0) / Math.Max(words.Length, 1);
                if (score > 0)
                {
                    articles.Rows.Add(article[0], article[1], article[2], score);
                }
            }
            return articles;
        }
    }
}
