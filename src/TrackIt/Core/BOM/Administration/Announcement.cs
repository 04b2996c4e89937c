/*
 * Holds one announcement: its message, who created it and when, and its expiration date.
 */
using System;

namespace TrackIt.Core.BOM.Administration
{
    public class Announcement
    {
        public int Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public string Message { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
