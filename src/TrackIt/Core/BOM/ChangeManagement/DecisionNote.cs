/*
 * A note recorded with a change decision: its status category, text, author and creation time.
 */
using System;
using TrackIt.Utility.Common;

namespace TrackIt.Core.BOM.ChangeManagement
{
    public class DecisionNote
    {
        /// <summary>
        /// The decision status that the note went with.
        /// </summary>
        public DecisionStatusType Category { get; set; }

        public string LocalizedCategory
        {
            // Derived from the enum member's name by StringUtility.ToWords, not from a Localizer
            // label.
            get { return StringUtility.ToWords(Category.ToString()); }
        }

        public string Text { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }
    }
}
