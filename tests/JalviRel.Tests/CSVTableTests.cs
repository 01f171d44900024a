/*
 * Drives CSVTable over small GBK-encoded files written to the temp path inherited from TempFile.
 * The tests cover header parsing, cursor moves, trimming, name case, end-of-table behaviour, a
 * small line buffer, a missing file, and TextRow splitting on its own.
 */
using System;
using System.IO;
using System.Linq;
using JalviRel.Data;
using Xunit;

namespace JalviRel.Tests
{
    public class CSVTableTests : TempFile
    {
        private CSVTable Open(string text, Action<CSVTable> setUp = null)
        {
            File.WriteAllText(path, text, EncodingExtend.GBK);
            var table = new CSVTable(path, EncodingExtend.GBK);
            // setUp runs before Open because BufferLineCount can't be changed once the table is
            // open.
            if (setUp != null) setUp(table);
            table.Open();
            return table;
        }

        [Fact]
        public void ReadsFieldsAndMovesThroughTheRows()
        {
            // The header row supplies the field names with quotes removed, and unquoted "Qty"
            // works too. RowCount is 3 because the header is not counted.
            using (var table = Open("\"Code\",\"Name\",Qty\r\n\"A1\",\"苹果\",3\r\n\"B2\",Pear,12.5\r\n\"C3\",Plum,7\r\n"))
            {
                Assert.Equal(new[] { "Code", "Name", "Qty" }, table.Fields.Select(f => f.Name));
                Assert.Equal(3, table.RowCount);

                table.First();
                Assert.True(table.Bof);
                // Name lookup ignores case by default, so "code" finds "Code".
                Assert.Equal("A1", table.GetFieldValue("code").AsString);
                Assert.Equal("苹果", table.GetFieldValue(1).AsString);
                Assert.Equal(3, table.GetFieldValue("Qty").AsInteger);

                table.Next();
                Assert.False(table.Bof);
                Assert.Equal(12.5, table.GetFieldValue(2).AsDouble);
                // AsChar takes the first character of "Pear".
                Assert.Equal('P', table.GetFieldValue(1).AsChar);

                table.Last();
                Assert.Equal(7L, table.CurrentRow["Qty"].AsInt64);
                table.Prior();
                Assert.Equal("B2", table.CurrentRow[0].AsString);
                // Go is zero-based, so 2 is the last row; one more Next sets Eof and leaves no
                // current row.
                table.Go(2);
                table.Next();
                Assert.True(table.Eof);
                Assert.Null(table.CurrentRow);
            }
        }

        [Fact]
        public void ValueTrimModeTrimsBeforeTheQuotesAreRemoved()
        {
            // By default the spaces around a value belong to it, so the quotes stay as well. With
            // All, the outer spaces are trimmed first, then the quotes are stripped, keeping the
            // inner spaces of " x ". With Left, only the leading space of " y " goes.
            const string text = "a,b\r\n  \" x \"  , y \r\n";
            using (var table = Open(text))
            {
                table.First();
                Assert.Equal("  \" x \"  ", table.GetFieldValue(0).AsString);
                Assert.Equal(" y ", table.GetFieldValue(1).AsString);
            }
            using (var table = Open(text, t => t.ValueTrimMode = TextValueTrimMode.All))
            {
                table.First();
                Assert.Equal(" x ", table.GetFieldValue(0).AsString);
                Assert.Equal("y", table.GetFieldValue(1).AsString);
            }
            using (var table = Open(text, t => t.ValueTrimMode = TextValueTrimMode.Left))
            {
                table.First();
                Assert.Equal("y ", table.GetFieldValue(1).AsString);
            }
        }

        [Fact]
        public void NamesMatchWithoutCaseUnlessMatchCaseIsSet()
        {
            using (var table = Open("Code,Name\r\nA1,Apple\r\n"))
            {
                table.First();
                Assert.Equal("A1", table.GetFieldValue("CODE").AsString);
                Assert.Null(table.GetFieldValue("Price"));

                // MatchCase switches to exact names, so "CODE" stops matching; a missing name
                // returns null rather than throwing.
                table.MatchCase = true;
                Assert.Null(table.GetFieldValue("CODE"));
                Assert.Equal(1, table.GetFieldIndex("Name"));
            }
        }

        [Fact]
        public void GoingPastTheEndSetsEofAndPriorFromTheFirstRowThrows()
        {
            using (var table = Open("a\r\n1\r\n2\r\n"))
            {
                // With two data rows (indices 0 and 1), Go(5) sets Eof and leaves CurrentRowIndex
                // at 2, one past the last row.
                table.Go(5);
                Assert.True(table.Eof);
                Assert.Equal(2, table.CurrentRowIndex);

                table.First();
                // Prior from row 0 throws IndexOutOfRangeException and leaves the table at Eof.
                Assert.Throws<IndexOutOfRangeException>(() => table.Prior());
                Assert.True(table.Eof);
            }
        }

        [Fact]
        public void ABufferSmallerThanTheTableIsRefilledOnEachMove()
        {
            // A header "n" and then rows 0 to 6 with LF endings, so each row's value equals its
            // index. The jumps forward and back mostly land outside the two buffered lines.
            var text = "n\n" + string.Join("\n", Enumerable.Range(0, 7)) + "\n";
            using (var table = Open(text, t => t.BufferLineCount = 2))
            {
                Assert.Throws<InvalidOperationException>(() => table.BufferLineCount = 3);
                foreach (var row in new[] { 6, 0, 3, 4, 1 })
                {
                    table.Go(row);
                    Assert.Equal(row, table.GetFieldValue(0).AsInteger);
                }
            }
        }

        [Fact]
        public void OpeningAMissingFileThrows()
        {
            File.Delete(path);
            using (var table = new CSVTable(path, EncodingExtend.GBK))
            {
                // Both Open and FieldCount throw InvalidOperationException when the file is gone.
                Assert.Throws<InvalidOperationException>(() => table.Open());
                Assert.Throws<InvalidOperationException>(() => table.FieldCount);
            }
        }

        [Fact]
        public void FieldsAfterOneWithoutASeparatorAreEmpty()
        {
            // Field b has no SplitChar, so it takes all of "yz" that remains, and c, which comes
            // after it, is left empty.
            var fields = new[]
            {
                new TextField { Name = "a", SplitChar = ',' },
                new TextField { Name = "b" },
                new TextField { Name = "c", SplitChar = ',' },
            };
            var row = new TextRow(0, fields);
            row.FillValue("x,yz");

            Assert.Equal(new[] { "x", "yz", "" }, Enumerable.Range(0, 3).Select(i => row[i].AsString));
        }
    }
}
