using System;
using System.IO;
using System.Linq;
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

        [Fact]
        public void AddFieldKeepsThePrecisionAndACharValueIsWrittenWhole()
        {
            var creator = new CSVTableCreator(path);
            creator.BeginAddField();
            creator.AddField("Price", TableFieldType.Float, 12, 10, 2);
            creator.AddField("Mark", TableFieldType.String, 2, 0, 0);
            creator.EndAddField();
            creator.AddValue(1, '中');
            creator.Post();
            creator.Save();
            creator.Dispose();

            Assert.Equal(10, creator.Fields[0].Precision);
            Assert.Equal("\"\",\"中\"", File.ReadAllLines(path, EncodingExtend.GBK)[1]);
        }

        [Fact]
        public void FieldsAfterOneWithoutASeparatorAreEmpty()
        {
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
