/*
 * Writes tables with CSVTableCreator and TextTableCreator into the temp file from TempFile. The
 * tests then check the text produced or read it back with CSVTable. Each follows the creator's
 * call order: declare fields between BeginAddField and EndAddField, set values by column index,
 * Post the row, call Next for another, then Save and Dispose. Together they cover type conversion,
 * cutting to width, rounding to scale, padding, buffered rows and rejected input.
 */
using System.IO;
using System.Linq;
using JalviRel.Data;
using Xunit;

namespace JalviRel.Tests
{
    public class TableCreatorTests : TempFile
    {
        [Fact]
        public void WritesACSVThatCSVTableReadsBack()
        {
            var creator = new CSVTableCreator(path);
            creator.BeginAddField();
            creator.AddField("Code", TableFieldType.String, 4, 0, 0);
            creator.AddField("Grade", TableFieldType.String, 1, 0, 0);
            creator.AddField("Level", TableFieldType.Number, 3, 0, 0);
            creator.AddField("Qty", TableFieldType.Number, 5, 0, 0);
            creator.AddField("Price", TableFieldType.Float, 8, 8, 1);
            creator.EndAddField();
            creator.AddValue(0, "A001");
            creator.AddValue(1, 'B');
            // The byte 55 goes into a Number field, so it reads back as 55, which the assertion
            // casts to '7'.
            creator.AddValue(2, (byte)'7');
            creator.AddValue(3, 42);
            // Scale 1 rounds 9.96 to 10.0.
            creator.AddValue(4, 9.96);
            creator.Post();
            creator.Next();
            creator.AddValue(0, "B002");
            creator.Post();
            creator.Save();
            creator.Dispose();

            Assert.Equal(2, creator.RowCount);
            using (var table = new CSVTable(path, EncodingExtend.Default))
            {
                table.Open();
                Assert.Equal(2, table.RowCount);
                Assert.Equal(new object[] { "A001", 'B', '7', 42, 10.0 },
                    new object[] { table.GetFieldValue(0).AsString, table.GetFieldValue(1).AsChar, (char)table.GetFieldValue(2).AsByte,
                        table.GetFieldValue(3).AsInteger, table.GetFieldValue(4).AsDouble });
                table.Next();
                Assert.Equal("B002", table.GetFieldValue("Code").AsString);
                // A field not set in a row is written empty.
                Assert.Equal("", table.GetFieldValue("Qty").AsString);
            }
        }

        [Fact]
        public void TextTableCreatorPadsFixedWidthFields()
        {
            var creator = new TextTableCreator(path, EncodingExtend.Default);
            creator.BeginAddField();
            creator.AddField("Id", TableFieldType.Number, 4, 0, 0, true, true, '0', null, null);
            creator.AddField("Name", TableFieldType.String, 6, 0, 0, false, true, '.', '|', null);
            creator.EndAddField();
            creator.AddValue(0, 42);
            creator.AddValue(1, "ab");
            creator.Post();
            creator.Save();
            creator.Dispose();

            // 42 becomes 0042, filled with '0' on the left to width 4. ab becomes ab.... with '.'
            // on the right to width 6, followed by '|'. The header keeps the names unpadded but
            // still ends with '|'.
            Assert.Equal(new[] { "IdName|", "0042ab....|" }, File.ReadAllLines(path));
        }

        [Fact]
        public void RowsBeyondTheBufferAreWrittenInOrderAndLongValuesAreCut()
        {
            // The 2 given here is smaller than the five rows written, and the file must still hold
            // all five in order.
            var creator = new CSVTableCreator(path, 2);
            creator.BeginAddField();
            creator.AddField("Code", TableFieldType.String, 3, 0, 0);
            creator.AddField("Note", TableFieldType.String, 2, 0, 0);
            creator.EndAddField();
            for (int i = 0; i < 5; i++)
            {
                creator.AddValue(0, "R" + i + "xyz");
                if (i < 2)
                    creator.AddValue(1, "n" + i);
                creator.Post();
                creator.Next();
            }
            creator.Save();
            creator.Dispose();

            // Values longer than the width are cut, so R0xyz becomes R0x. Every value is quoted,
            // and the final Next without Post adds no row.
            Assert.Equal(new[] { "\"Code\",\"Note\"", "\"R0x\",\"n0\"", "\"R1x\",\"n1\"", "\"R2x\",\"\"", "\"R3x\",\"\"", "\"R4x\",\"\"" },
                File.ReadAllLines(path));
        }

        [Fact]
        public void AddFieldFromSchemaTableTakesTheFieldsOfASchemaTable()
        {
            var schema = SchemaTableHelper.CreateSchemaTable(new[]
            {
                new TableFieldInfo { Name = "Name", Type = TableFieldType.String, Width = 10 },
                new TableFieldInfo { Name = "Qty", Type = TableFieldType.Number, Width = 5 },
            });
            var creator = new CSVTableCreator(path);
            // The fields come from the schema table here, with no BeginAddField or EndAddField
            // call.
            creator.AddFieldFromSchemaTable(schema);
            creator.AddValue(0, "Pear");
            creator.AddValue(1, 3);
            creator.Post();
            creator.Save();
            creator.Dispose();

            Assert.Equal(new[] { TableFieldType.String, TableFieldType.Number }, creator.Fields.Select(f => f.Type));
            Assert.Equal(new[] { "\"Name\",\"Qty\"", "\"Pear\",\"3\"" }, File.ReadAllLines(path));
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

            // Scale 2 gives 3.14, and the exact midpoint 0.125 rounds away from zero to 0.13.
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
            // The two-byte GBK character fits width 2 and is written whole, while the unset Price
            // is empty.
            Assert.Equal("\"\",\"中\"", File.ReadAllLines(path, EncodingExtend.GBK)[1]);
        }

        [Fact]
        public void AnUnknownColumnIsRejected()
        {
            var creator = new CSVTableCreator(path);
            creator.BeginAddField();
            creator.AddField("Code");
            creator.EndAddField();
            // Index 1 is past the only field, and a bool value has no conversion.
            Assert.Throws<System.InvalidOperationException>(() => creator.AddValue(1, "x"));
            Assert.Throws<System.NotSupportedException>(() => creator.AddValue(0, true));
            creator.Dispose();
        }
    }
}
