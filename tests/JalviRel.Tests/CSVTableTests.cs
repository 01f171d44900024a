using System;
using System.IO;
using JalviRel.Data;
using Xunit;

namespace JalviRel.Tests
{
    public class CSVTableTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void ADoubleInAFieldOfScaleTwoIsWrittenRoundedToTwoDecimals()
        {
            var creator = new CSVTableCreator(path);
            creator.BeginAddField();
            creator.AddField("Price", TableFieldType.Float, 12, 10, 2);
            creator.EndAddField();
            creator.AddValue(0, 3.14159);
            creator.Post();
            creator.Next();
            creator.AddValue(0, 0.125);
            creator.Post();
            creator.Save();
            creator.Dispose();

            Assert.Equal(new[] { "\"Price\"", "\"3.14\"", "\"0.13\"" }, File.ReadAllLines(path));
        }
    }
}
