using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Comment = Torrora.Platform.Models.Comment;

namespace Torrora.Platform.Utils
{
    /// <summary>
    /// The JSON a cell's comment holds: the elements and dimensions mapped to the cell and its
    /// fact properties.
    /// </summary>
    internal static class CellComment
    {
        /// <summary>
        /// An existing comment is expected to hold the JSON of an earlier mapping; a cell without
        /// one gives a new Comment.
        /// </summary>
        public static Comment Read(Range cell)
        {
            var existingCommentContent = cell?.Comment?.Text() ?? string.Empty;

            return string.IsNullOrEmpty(existingCommentContent)
                ? new Comment()
                : JsonConvert.DeserializeObject<Comment>(existingCommentContent);
        }

        public static void Write(Range cell, Comment comment)
        {
            // Null members are left out, so an unset dimension name or empty section does not
            // appear in the JSON.
            var commentJson = JsonConvert.SerializeObject(comment, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            if (cell.Comment != null)
            {
                // Excel will not add a comment to a cell that already has one, so the old
                // comment is deleted first.
                cell.Comment.Delete();
            }

            cell.AddComment(commentJson);
        }
    }
}
