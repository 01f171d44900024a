/*
 * Maps between ADO.NET schema tables and TableFieldInfo. GetFieldFromSchemaTable reads one schema
 * row, such as those a DbDataReader reports, and picks one of the four TableFieldType kinds from
 * the row's .NET data type name, adjusting width, precision and scale to suit it.
 * CreateSchemaTable goes the other way and builds a fresh schema table with one row per field.
 * Neither method keeps state between calls.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;

namespace JalviRel.Data
{
    public static class SchemaTableHelper
    {

        #region 公共方法

        /// <summary>
        /// 从架构表中获取表字段信息
        /// </summary>
        /// <param name="row">表格架构中的行</param>
        /// <returns>返回表字段信息</returns>
        public static TableFieldInfo GetFieldFromSchemaTable(DataTable table, DataRow row)
        {
            // Starts from the constructor defaults, String and width 10, which the steps below
            // overwrite.
            TableFieldInfo field = new TableFieldInfo();
            field.Name = row[SchemaTableColumn.ColumnName].ToString();
            Int32 width;
            // A ColumnSize that is DBNull or otherwise not an Int32 falls back to 2000; precision
            // and scale fall back to 0 in the same way.
            if (!Int32.TryParse(row[SchemaTableColumn.ColumnSize].ToString(), out width))
            {
                width = 2000;
            }
            // The cast is unchecked in the default context, so out-of-range sizes wrap: -1 becomes
            // 65535 and 70000 becomes 4464.
            field.Width = (UInt16)width;
            Int32 precision;
            if (!Int32.TryParse(row[SchemaTableColumn.NumericPrecision].ToString(), out precision))
            {
                precision = 0;
            }
            field.Precision = (UInt16)precision;
            Int32 scale;
            if (!Int32.TryParse(row[SchemaTableColumn.NumericScale].ToString(), out scale))
            {
                scale = 0;
            }
            field.Scale = (UInt16)scale;
            // Types are matched by their full name as text, so the Double branch compares against
            // "System.Double".
            string dataType = row[SchemaTableColumn.DataType].ToString();
            if (dataType == typeof(string).ToString())
            {
                field.Type = TableFieldType.String;
                field.Precision = 0;
                field.Scale = 0;
            }
            else if (dataType == typeof(Double).ToString() || dataType == typeof(Single).ToString() || dataType == typeof(Decimal).ToString())
            {
                // The provider-specific type column is optional in schema tables; without it, or
                // when the provider type name lacks OracleNumber, floating and decimal columns are
                // plain Float.
                if (table.Columns.Contains(SchemaTableOptionalColumn.ProviderSpecificDataType))
                {
                    string provType = row[SchemaTableOptionalColumn.ProviderSpecificDataType].ToString();
                    if (provType.IndexOf("OracleNumber") >= 0)
                    {
                        if (dataType == typeof(Double).ToString() || dataType == typeof(Single).ToString())
                        {
                            // An Oracle number reported as Double or Single with no scale holds
                            // whole values, so it becomes Number; with a scale it is Float.
                            if (field.Scale == 0) field.Type = TableFieldType.Number; else field.Type = TableFieldType.Float;
                        }
                        else if (dataType == typeof(Decimal).ToString())
                        {
                            // A Decimal with neither precision nor scale takes the width as its
                            // precision and at most 8 decimals: width 22 gives precision 22 and
                            // scale 8, and width 5 gives 5 and 5.
                            if (field.Precision == 0 && field.Scale == 0)
                            {
                                field.Precision = field.Width;
                                field.Scale = (UInt16)((field.Width <= 8) ? field.Width : 8);
                            }
                            field.Type = TableFieldType.Float;
                        }
                    }
                    else
                    {
                        field.Type = TableFieldType.Float;
                    }
                }
                else
                {
                    field.Type = TableFieldType.Float;
                }
                if (dataType == typeof(Double).ToString() || dataType == typeof(Single).ToString())
                {
                    // A zero precision for Double or Single becomes four times the width, e.g.
                    // width 8 gives 32; the UInt16 cast wraps from width 16384 upward, where 16384
                    // gives 0.
                    if (field.Precision == 0) field.Precision = (UInt16)(field.Width * 4);
                }
            }
            else if (dataType == typeof(Int32).ToString())
            {
                // Integer-like types, here and in the Int64, byte and bool branches, take the
                // reported precision as their width when one is given and never keep a scale.
                field.Type = TableFieldType.Number;
                if (field.Precision > 0) field.Width = field.Precision;
                field.Scale = 0;
            }
            else if (dataType == typeof(Int64).ToString())
            {
                field.Type = TableFieldType.Number;
                if (field.Precision > 0) field.Width = field.Precision;
                field.Scale = 0;
            }
            else if (dataType == typeof(byte).ToString())
            {
                field.Type = TableFieldType.Number;
                if (field.Precision > 0) field.Width = field.Precision;
                field.Scale = 0;
            }
            else if (dataType == typeof(Guid).ToString())
            {
                field.Type = TableFieldType.General;
                field.Precision = 0;
                field.Scale = 0;
            }
            else if (dataType == typeof(bool).ToString())
            {
                field.Type = TableFieldType.Number;
                if (field.Precision > 0) field.Width = field.Precision;
                field.Scale = 0;
            }
            else if (dataType == typeof(DateTime).ToString())
            {
                // Width is precision plus scale plus 6, so precision 7 and scale 3 give width 16.
                field.Type = TableFieldType.Float;
                field.Width = (UInt16)(field.Precision + field.Scale + 6);
            }
            else if (dataType == typeof(TimeSpan).ToString())
            {
                field.Type = TableFieldType.Float;
            }
            else if (dataType == typeof(byte[]).ToString())
            {
                field.Type = TableFieldType.General;
                field.Precision = 0;
                field.Scale = 0;
            }
            else
            {
                // Types not listed above, System.Int16 among them, end the mapping with
                // NotSupportedException.
                throw new NotSupportedException("未知数据类型" + dataType);
            }

            if (field.Type == TableFieldType.Float)
            {
                // A Float column is widened to its precision, so width 8 with precision 32 ends as
                // width 32.
                if (field.Width < field.Precision)
                {
                    field.Width = field.Precision;
                }
            }

            try
            {
                // Replaces the StandardType that the Type setter chose with the reported type
                // itself, so an Int64 column gets System.Int64 instead of int and a bool column
                // gets System.Boolean; an exception from the lookup leaves the setter's choice in
                // place.
                field.StandardType = Type.GetType(dataType);
            }
            catch (Exception)
            {
            }
            return field;
        }


        /// <summary>
        /// 创建表格架构对象
        /// </summary>
        /// <param name="columns">列名称</param>
        /// <returns>返回架构对象</returns>
        public static DataTable CreateSchemaTable(TableFieldInfo[] columns)
        {
            // Builds an empty table whose columns carry the standard schema column names; the
            // invariant locale keeps string comparison in it independent of the current culture.
            var schemaTable = new DataTable("SchemaTable");
            schemaTable.Locale = CultureInfo.InvariantCulture;
            var columnName = new DataColumn(SchemaTableColumn.ColumnName, typeof(string));
            var columnOrdinal = new DataColumn(SchemaTableColumn.ColumnOrdinal, typeof(int));
            columnOrdinal.DefaultValue = 0;
            var columnSize = new DataColumn(SchemaTableColumn.ColumnSize, typeof(int));
            // Precision can take the width, up to 65535, so it is stored as int like the size.
            var numericPrecision = new DataColumn(SchemaTableColumn.NumericPrecision, typeof(int));
            var numericScale = new DataColumn(SchemaTableColumn.NumericScale, typeof(short));
            var dataType = new DataColumn(SchemaTableColumn.DataType, typeof(Type));
            var providerSpecificDataType = new DataColumn(SchemaTableOptionalColumn.ProviderSpecificDataType, typeof(Type));
            var nonVersionedProviderType = new DataColumn(SchemaTableColumn.NonVersionedProviderType, typeof(int));
            var providerType = new DataColumn(SchemaTableColumn.ProviderType, typeof(int));
            var isLong = new DataColumn(SchemaTableColumn.IsLong, typeof(bool));
            isLong.DefaultValue = false;
            var allowDBNull = new DataColumn(SchemaTableColumn.AllowDBNull, typeof(bool));
            var isUnique = new DataColumn(SchemaTableColumn.IsUnique, typeof(bool));
            var isKey = new DataColumn(SchemaTableColumn.IsKey, typeof(bool));
            var isAutoIncrement = new DataColumn(SchemaTableOptionalColumn.IsAutoIncrement, typeof(bool));
            var baseSchemaName = new DataColumn(SchemaTableColumn.BaseSchemaName, typeof(string));
            var baseTableName = new DataColumn(SchemaTableColumn.BaseTableName, typeof(string));
            var baseColumnName = new DataColumn(SchemaTableColumn.BaseColumnName, typeof(string));
            var isAliased = new DataColumn(SchemaTableColumn.IsAliased, typeof(bool));
            var isExpression = new DataColumn(SchemaTableColumn.IsExpression, typeof(bool));
            // The schema's column order follows these Add calls, not the order in which the
            // columns were declared above.
            schemaTable.Columns.Add(columnName);
            schemaTable.Columns.Add(columnOrdinal);
            schemaTable.Columns.Add(columnSize);
            schemaTable.Columns.Add(numericPrecision);
            schemaTable.Columns.Add(numericScale);
            schemaTable.Columns.Add(isUnique);
            schemaTable.Columns.Add(isKey);
            schemaTable.Columns.Add(baseColumnName);
            schemaTable.Columns.Add(baseSchemaName);
            schemaTable.Columns.Add(baseTableName);
            schemaTable.Columns.Add(dataType);
            schemaTable.Columns.Add(allowDBNull);
            schemaTable.Columns.Add(providerType);
            schemaTable.Columns.Add(isAliased);
            schemaTable.Columns.Add(isExpression);
            schemaTable.Columns.Add(isAutoIncrement);
            schemaTable.Columns.Add(isLong);
            schemaTable.Columns.Add(providerSpecificDataType);
            schemaTable.Columns.Add(nonVersionedProviderType);
            // Each field yields one row whose ordinal is its position in the array; the field's
            // own Index is not used.
            for (int i = 0; i < columns.Length; i++)
            {
                TableFieldInfo info = columns[i];
                DataRow dataRow = schemaTable.NewRow();
                dataRow[columnName] = info.Name;
                dataRow[columnOrdinal] = i;
                dataRow[columnSize] = info.Width;
                // A zero precision reports the width instead, so a String field of width 10 shows
                // precision 10.
                dataRow[numericPrecision] = info.Precision == 0 ? info.Width : info.Precision;
                dataRow[numericScale] = info.Scale;
                // Every row describes a nullable column that is not unique, not a key, not
                // aliased, not computed and not auto-incremented, with provider type codes of 0.
                dataRow[isUnique] = false;
                dataRow[isKey] = false;
                dataRow[baseColumnName] = info.Name;
                dataRow[baseSchemaName] = null;
                dataRow[baseTableName] = null;
                dataRow[dataType] = info.StandardType;
                dataRow[allowDBNull] = true;
                dataRow[providerType] = 0;
                dataRow[isAliased] = false;
                dataRow[isExpression] = false;
                dataRow[isAutoIncrement] = false;
                dataRow[isLong] = false;
                dataRow[providerSpecificDataType] = info.StandardType;
                dataRow[nonVersionedProviderType] = 0;
                schemaTable.Rows.Add(dataRow);
            }
            // AcceptChanges marks the added rows Unchanged, so the returned table carries no
            // pending inserts.
            schemaTable.AcceptChanges();
            return schemaTable;
        }

        #endregion
    }
}
