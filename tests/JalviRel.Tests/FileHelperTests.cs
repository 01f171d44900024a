/*
 * Exercises FileHelper against two temporary files: comparing contents, copying only on change,
 * and finding line positions in a whole file and in the first bytes of a stream. The inherited
 * TempFile supplies path and its cleanup. Each instance also creates a second temp file, other,
 * which Dispose deletes after the base cleanup.
 */
using System;
using System.IO;
using System.Linq;
using JalviRel.IO;
using Xunit;

namespace JalviRel.Tests
{
    public class FileHelperTests : TempFile
    {
        private readonly string other = Path.GetTempFileName();

        public override void Dispose()
        {
            base.Dispose();
            File.Delete(other);
        }

        [Fact]
        public void ComparesFilesAndCopiesOnlyWhenChanged()
        {
            File.WriteAllText(path, "abc");
            File.WriteAllText(other, "abc");
            Assert.Equal(0, FileHelper.Compare(path, other));
            File.WriteAllText(other, "abd");
            Assert.Equal(-1, FileHelper.Compare(path, other));
            File.WriteAllText(other, "ab");
            Assert.Equal(1, FileHelper.Compare(path, other));
            // A missing file sorts before an existing one. A missing second file gives 1 and a
            // missing first file gives -1.
            Assert.Equal(1, FileHelper.Compare(path, other + ".missing"));
            Assert.Equal(-1, FileHelper.Compare(path + ".missing", other));

            Assert.True(FileHelper.CopyIfChanged(path, other));
            Assert.Equal("abc", File.ReadAllText(other));
            // After the copy above the contents match, and the source is also made older than the
            // destination, so nothing is copied.
            File.SetLastWriteTime(path, File.GetLastWriteTime(other).AddMinutes(-1));
            Assert.False(FileHelper.CopyIfChanged(path, other));
            // A missing source copies nothing and returns false instead of throwing.
            Assert.False(FileHelper.CopyIfChanged(path + ".missing", other));

            File.Delete(other);
            Assert.True(FileHelper.CopyIfChanged(path, other));
        }

        [Fact]
        public void FindsTheLinesOfATextFile()
        {
            File.WriteAllText(path, "ab\r\ncd\n\nxyz");
            var lines = FileHelper.GetTextFileLinePosition(path);
            // Each entry reads LineIndex:Position:Length, and Length counts the terminator. So
            // ab\r\n spans 4 bytes at 0, cd\n spans 3 at 4, the empty line spans 1 at 7, and the
            // unterminated xyz spans 3 at 8.
            Assert.Equal(new[] { "0:0:4", "1:4:3", "2:7:1", "3:8:3" },
                lines.OrderBy(p => p.Key).Select(p => p.Value.LineIndex + ":" + p.Value.Position + ":" + p.Value.Length));
            Assert.Equal(4, FileHelper.GetTextFileLineCount(path));

            File.AppendAllText(path, "\n");
            // A trailing newline ends the last line instead of starting a fifth one, and an empty
            // file has no lines.
            Assert.Equal(4, FileHelper.GetTextFileLineCount(path));
            File.WriteAllText(path, "");
            Assert.Equal(0, FileHelper.GetTextFileLineCount(path));
        }

        [Fact]
        public void FindsTheLinesInTheFirstBytesOfAStream()
        {
            File.WriteAllText(path, "ab\ncd\nef\n");
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                stream.Seek(4, SeekOrigin.Begin);
                var lines = FileHelper.GetTextFileLinePosition(stream, 4);
                Assert.Equal(new[] { "0:3", "3:6" }, lines.OrderBy(p => p.Key).Select(p => p.Value.Position + ":" + p.Value.Length));
                // Positions are counted from the start of the stream despite the earlier seek, and
                // the stream is left at position 0.
                Assert.Equal(0, stream.Position);
            }
        }
    }
}
