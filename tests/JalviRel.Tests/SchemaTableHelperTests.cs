/*
 * Checks how SchemaTableHelper maps schema-table rows to TableFieldInfo, and its round trip
 * through CreateSchemaTable. The Field helper builds a one-row schema table with the standard
 * column names. Each case therefore varies only the data type, size, precision, scale and provider
 * type.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using JalviRel.Data;
using Xunit;

namespace JalviRel.Tests
{
    public class SchemaTableHelperTests
    {
        private static TableFieldInfo Field(Type type, object size, object precision, object scale, string providerType = "")
        {
            var table = new DataTable();
            table.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            table.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            table.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(int));
            table.Columns.Add(SchemaTableColumn.NumericScale, typeof(int));
            table.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            table.Columns.Add(SchemaTableOptionalColumn.ProviderSpecificDataType, typeof(string));
            var row = table.Rows.Add("F", size, precision, scale, type, providerType);
            return SchemaTableHelper.GetFieldFromSchemaTable(table, row);
        }

        [Fact]
        public void MapsEachClrTypeToAFieldType()
        {
            var text = Field(typeof(string), 20, 5, 2);
            // For strings the width comes from ColumnSize, and the table's precision and scale are
            // not used.
            Assert.Equal(new object[] { TableFieldType.String, (ushort)20, (ushort)0, (ushort)0, typeof(string) },
                new object[] { text.Type, text.Width, text.Precision, text.Scale, text.StandardType });

            var number = Field(typeof(int), 4, 10, 0);
            // For int the width is the precision 10, not the 4-byte size.
            Assert.Equal(new object[] { TableFieldType.Number, (ushort)10, true, typeof(int) },
                new object[] { number.Type, number.Width, number.IsNumeric, number.StandardType });

            var real = Field(typeof(double), 8, DBNull.Value, DBNull.Value);
            // With no precision or scale, a double gets width and precision 32.
            Assert.Equal(new object[] { TableFieldType.Float, (ushort)32, (ushort)32 }, new object[] { real.Type, real.Width, real.Precision });

            // A provider type of OracleNumber with scale 0 turns a double into an integer Number
            // field.
            var oracleInteger = Field(typeof(double), 8, 10, 0, "OracleNumber");
            Assert.Equal(TableFieldType.Number, oracleInteger.Type);

            var oracleDecimal = Field(typeof(decimal), 22, DBNull.Value, DBNull.Value, "System.Data.OracleClient.OracleNumber");
            // With no precision given, the Oracle decimal takes its width and precision from its
            // size 22. It also gets scale 8 and keeps decimal as its standard type.
            Assert.Equal(new object[] { TableFieldType.Float, (ushort)22, (ushort)22, (ushort)8, typeof(decimal) },
                new object[] { oracleDecimal.Type, oracleDecimal.Width, oracleDecimal.Precision, oracleDecimal.Scale, oracleDecimal.StandardType });

            var date = Field(typeof(DateTime), DBNull.Value, 10, 3);
            // A DateTime comes back as a Float of width 19, whatever its precision and scale.
            Assert.Equal(new object[] { TableFieldType.Float, (ushort)19 }, new object[] { date.Type, date.Width });

            // char has no mapping and is rejected.
            Assert.Throws<NotSupportedException>(() => Field(typeof(char), 1, 0, 0));
        }

        [Fact]
        public void ASchemaTableGivesBackItsFields()
        {
            var fields = new[]
            {
                new TableFieldInfo { Name = "Name", Type = TableFieldType.String, Width = 10 },
                new TableFieldInfo { Name = "Qty", Type = TableFieldType.Number, Width = 5, Precision = 5 },
                new TableFieldInfo { Name = "Price", Type = TableFieldType.Float, Width = 12, Precision = 10, Scale = 2 },
                new TableFieldInfo { Name = "Text", Width = TableFieldInfo.MaxWidth },
            };
            var schema = SchemaTableHelper.CreateSchemaTable(fields);

            // Each row read back must match its source field on name, type, width, precision and
            // scale. This includes the Text field, which is left at its default type with
            // MaxWidth.
            var back = schema.Rows.Cast<DataRow>().Select(row => SchemaTableHelper.GetFieldFromSchemaTable(schema, row)).ToList();
            Assert.Equal(fields.Select(f => f.Name + f.Type + f.Width + f.Precision + f.Scale),
                back.Select(f => f.Name + f.Type + f.Width + f.Precision + f.Scale));
        }
    }
}
