/*
 * Writes a text table row by row through a fixed buffer of reusable rows. The caller defines
 * columns between BeginAddField and EndAddField; EndAddField numbers the fields, allocates
 * bufferCount empty rows and writes the header line. For each row the caller fills the current
 * slot with AddValue, then calls Post and then Next. Posting into the last slot formats and writes
 * the whole buffer in one call, Save writes whatever is left, and Dispose closes the underlying
 * StreamWriter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace JalviRel.Data {
    [DataContractAttribute()]
    public class TextTableCreator : ITableCreator {
        private bool disposed = false;
        private readonly string tableName;
        protected readonly StreamWriter fileWriter;
        protected readonly List<TextField> columnList;
        private int rowCount;
        private readonly int bufferRowCount;
        private int currBufferIndex;
        /// <summary>
        /// Slots are reused: each holds a row whose values AddValue overwrites before the slot is
        /// written.
        /// </summary>
        private ITextRow[] rowBuffer;
        private ITextRow currRow;
        /// <summary>
        /// Rows posted since the last full-buffer write; Save writes slots 0 through unsavedCount -
        /// 1.
        /// </summary>
        private int unsavedCount;
        public TextTableCreator(string filePath, Encoding encoding, int bufferCount = 4096) {
            if (bufferCount <= 0) {
                throw new ArgumentOutOfRangeException(nameof(bufferCount), bufferCount, "超出范围");
            }
            this.tableName = filePath;
            // The file is created or overwritten here, before any field is defined.
            this.fileWriter = new StreamWriter(filePath, false, encoding, 8 * 1024);
            this.columnList = new List<TextField>();
            this.rowCount = 0;
            this.bufferRowCount = bufferCount;
            this.currBufferIndex = 0;
        }
        [DataMemberAttribute]
        public int FieldCount {
            get {
                return this.columnList.Count;
            }
        }
        [DataMemberAttribute]
        public IReadOnlyList<ITableFieldInfo> Fields {
            get {
                return this.columnList;
            }
        }

        [DataMemberAttribute]
        public int RowCount {
            get {
                return this.rowCount;
            }
        }

        ~TextTableCreator() {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing) {
            if (this.disposed) return;
            if (disposing) {
                this.fileWriter.Close();
            }
            this.disposed = true;
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void CheckColumnRange(int colIndex) {
            if (colIndex < 0 || colIndex >= columnList.Count) {
                throw new InvalidOperationException("字段序号超出范围");
            }
        }
        /// <summary>
        /// Every value starts as an empty string, so a field that is never given a value is written
        /// empty, though still padded or enclosed as its column says.
        /// </summary>
        protected virtual ITextRow CreateRow(int rowIndex, TextField[] columnArray) {
            TextRow row = new TextRow(rowIndex, columnArray);
            row.FillValue(string.Empty);
            return row;
        }
        /// <summary>
        /// Starts a fresh column list and resets RowCount; the row buffer is rebuilt only by
        /// EndAddField.
        /// </summary>
        public void BeginAddField() {
            columnList.Clear();
            this.rowCount = 0;
        }
        public void AddField(string name, TableFieldType type, ushort width, ushort precision, ushort scale) {
            AddField(name, type, width, precision, scale, false);
        }
        public virtual void AddField(TextField column) {
            this.columnList.Add(column);
        }
        /// <summary>
        /// The defaults give a comma-separated, double-quoted field; width is the character limit
        /// that AsString cuts values to.
        /// </summary>
        public virtual void AddField(string name, TableFieldType type, ushort width, ushort precision, ushort scale, bool rightAlign,
            bool needPadding = false, char paddingChar = ' ', char? splitChar = ',', char? valueEnclosedChar = '"') {
            TextField tableField = new TextField();
            tableField.Name = name;
            tableField.Type = type;
            tableField.Width = width;
            tableField.Precision = precision;
            tableField.Scale = scale;
            tableField.RightAlign = rightAlign;
            tableField.NeedPadding = needPadding;
            tableField.PaddingChar = paddingChar;
            tableField.SplitChar = splitChar;
            tableField.ValueEnclosedChar = valueEnclosedChar;
            this.columnList.Add(tableField);
        }
        public void AddField(string name) {
            // ushort.MaxValue as width leaves strings set through AsString practically uncut.
            AddField(name, TableFieldType.String, ushort.MaxValue, 0, 0, false);
        }
        /// <summary>
        /// Must run before any AddValue, Post or Next: it assigns each field its position as Index
        /// and creates rowBuffer, which those calls use.
        /// </summary>
        public virtual void EndAddField() {
            for (int ix = 0; ix < this.columnList.Count; ix++) {
                this.columnList[ix].Index = ix;
            }
            this.currBufferIndex = 0;
            this.rowBuffer = new ITextRow[this.bufferRowCount];
            var columnArray = this.columnList.ToArray();
            for (int ix = 0; ix < this.bufferRowCount; ix++) {
                this.rowBuffer[ix] = CreateRow(ix, columnArray);
            }
            this.currRow = this.rowBuffer[0];
            this.unsavedCount = 0;
            WriteFileHead();
            WriteFields();
        }
        protected virtual void WriteFileHead() {
        }
        /// <summary>
        /// Each name is wrapped in its enclosing character if there is one and followed by its
        /// separator if there is one; e.g. fields a and b, both with ',' and '"', give "a","b",
        /// with a trailing comma.
        /// </summary>
        protected virtual void WriteFields() {
            StringBuilder sb = new StringBuilder();
            // 写文件头
            for (int ix = 0; ix < this.columnList.Count; ix++) {
                if (this.columnList[ix].ValueEnclosedChar != null) {
                    sb.Append(this.columnList[ix].ValueEnclosedChar);
                    sb.Append(this.columnList[ix].Name);
                    sb.Append(this.columnList[ix].ValueEnclosedChar);
                } else {
                    sb.Append(this.columnList[ix].Name);
                }
                if (this.columnList[ix].SplitChar.HasValue) {
                    sb.Append(this.columnList[ix].SplitChar);
                }
            }
            this.fileWriter.WriteLine(sb.ToString());
        }
        protected virtual void WriteFileEnd() {
        }
        public void AddFieldFromSchemaTable(DataTable table) {
            try {
                BeginAddField();
                TableFieldInfo fieldInfo = null;
                for (int ix = 0; ix < table.Rows.Count; ix++) {
                    // Each schema row becomes one field, and the last one gets no separator, so
                    // neither the header nor the data lines end with a comma. EndAddField runs in
                    // finally, so the buffer and header exist even if reading the schema throws
                    // partway.
                    fieldInfo = SchemaTableHelper.GetFieldFromSchemaTable(table, table.Rows[ix]);
                    if (ix < table.Rows.Count - 1)
                        AddField(fieldInfo.Name, fieldInfo.Type, fieldInfo.Width, fieldInfo.Precision, fieldInfo.Scale, false, false);
                    else
                        AddField(fieldInfo.Name, fieldInfo.Type, fieldInfo.Width, fieldInfo.Precision, fieldInfo.Scale, false,
                            false, ' ', null, '"');
                }
            } finally {
                EndAddField();
            }
        }
        /// <summary>
        /// Boolean values are not supported by this writer, and TextValue rejects AsBoolean as
        /// well.
        /// </summary>
        public void AddValue(int colIndex, bool value) {
            throw new NotSupportedException();
        }
        public void AddValue(int colIndex, byte value) {
            CheckColumnRange(colIndex);
            this.currRow[colIndex].AsByte = value;
        }
        public void AddValue(int colIndex, char value) {
            CheckColumnRange(colIndex);
            this.currRow[colIndex].AsChar = value;
        }
        public void AddValue(int colIndex, int value) {
            CheckColumnRange(colIndex);
            this.currRow[colIndex].AsInteger = value;
        }
        public void AddValue(int colIndex, string value) {
            CheckColumnRange(colIndex);
            this.currRow[colIndex].AsString = value;
        }
        public void AddValue(int colIndex, double value) {
            CheckColumnRange(colIndex);
            this.currRow[colIndex].AsDouble = value;
        }
        /// <summary>
        /// Counts the row and, at the last slot, writes the whole buffer; Next must follow to move
        /// to the next slot. Example with bufferCount 3: posts at slots 0 and 1 only count, and the
        /// post at slot 2 writes three lines and sets the index to -1, so Next lands on slot 0.
        /// </summary>
        public void Post() {
            this.rowCount++;
            if (this.currBufferIndex < this.bufferRowCount - 1) {
                this.unsavedCount++;
            } else {
                StringBuilder sb = new StringBuilder(64 * 1024);
                var columnArray = this.columnList.ToArray();
                for (int ix = 0; ix < this.bufferRowCount; ix++) {
                    ITextRow row = this.rowBuffer[ix];
                    row.CreateFormattedString(sb);
                    sb.AppendLine();
                    // A written slot gets a new empty row, so fields the next batch leaves unset
                    // are written as empty.
                    this.rowBuffer[ix] = CreateRow(ix, columnArray);
                }
                this.fileWriter.Write(sb.ToString());
                this.currBufferIndex = -1;
                this.unsavedCount = 0;
            }
        }
        /// <summary>
        /// Also refreshes currRow from rowBuffer, which matters after a flush because the written
        /// slots were replaced with new rows.
        /// </summary>
        public void Next() {
            this.currBufferIndex++;
            this.currRow = this.rowBuffer[currBufferIndex];
        }

        public void Save() {
            // Writes only the posted rows of the partial batch, so a row that was filled but not
            // posted is not written; WriteFileEnd runs even when nothing was pending.
            if (this.rowCount > 0 && this.unsavedCount > 0) {
                StringBuilder sb = new StringBuilder(64 * 1024);
                for (int ix = 0; ix < this.unsavedCount; ix++) {
                    ITextRow row = this.rowBuffer[ix];
                    row.CreateFormattedString(sb);
                    sb.AppendLine();
                }
                this.fileWriter.Write(sb.ToString());
                this.currBufferIndex = -1;
            }
            WriteFileEnd();
        }
    }
}
