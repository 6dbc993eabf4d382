/*
 * Entity row for an admin change-log entry, holding a creation time, the int id in CreatedBy and a
 * free-text comment.
 */
using System;

namespace GovernMetadata.Model
{
    internal class GM_AdminChangeLog
    {
        public int Id { get; set; }

        public DateTimeOffset Created { get; set; }

        public int CreatedBy { get; set; }

        public string Comment { get; set; }
    }
}
