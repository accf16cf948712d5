/*
 * Checks that CellComment keeps a cell's tagging data as JSON in the Excel cell comment. A read,
 * change and write cycle keeps the values that were read before, and properties left null are not
 * written into the comment text.
 */
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Torrora.Platform.Models;
using Torrora.Platform.Utils;
using Xunit;
using Comment = Torrora.Platform.Models.Comment;

namespace Torrora.Platform.Tests
{
    public class CellCommentTests
    {
        [Fact]
        public void CommentJsonIsReplacedKeepingWhatWasReadAndLeavingOutNulls()
        {
            var sheet = (Worksheet)new Application().Workbooks.Add().ActiveSheet;
            var cell = sheet.Range["C3"];

            // A cell without a comment reads back as a Comment object whose Elements is null, not
            // as null.
            Assert.Null(CellComment.Read(cell).Elements);

            CellComment.Write(cell, new Comment { Elements = new[] { new Element { Name = "ifrs-full:Revenue" } } });
            var comment = CellComment.Read(cell);
            comment.Currency = "EUR";
            comment.Scale = 3;
            CellComment.Write(cell, comment);

            var text = cell.Comment.Text();
            Assert.DoesNotContain("Language", text);
            Assert.DoesNotContain("Dimensions", text);
            var written = CellComment.Read(cell);
            Assert.Equal("ifrs-full:Revenue", written.Elements.Single().Name);
            Assert.Equal(("EUR", 3), (written.Currency, written.Scale.Value));
        }
    }
}
