/*
 * Exposes a text file as a read-only, cursor-based table. Open gets the byte position and length
 * of every line, lets the subclass read the field definitions and row count, builds the field-name
 * index and positions the cursor. Go then serves rows from a block of up to BufferLineCount parsed
 * rows, rereading the file only when the requested row lies outside that block. Subclasses supply
 * header parsing, the row count and the line where data starts; all reads share the one FileStream
 * opened in OpenPrepare and released by Close or Dispose.
 */
using JalviRel.IO;

namespace JalviRel.Data {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading.Tasks;

    [DataContractAttribute()]
    public abstract class TextTable : ITableView {
        private bool disposed = false;
        private FileStream fileStream;
        /// <summary>
        /// Maps a zero-based line number of the whole file to that line's byte position and length,
        /// line ending included; data row r is stored under key r + GetDataStartLineNo().
        /// </summary>
        private IDictionary<int, TextLineInfo> positionDict;

        private int bufferMaxLine;
        /// <summary>
        /// Row number of bufferRowList[0]; together with the list's length it marks the window of
        /// rows Go can serve without reading the file.
        /// </summary>
        private int bufferStartLine;
        private byte[] bufferData;

        private ITableRow[] bufferRowList;

        private Dictionary<string, int> fieldNameDict;
        private bool isMatchCase;
        public TextTable(string filePath, Encoding encoding) {
            this.TableName = filePath;
            this.DataEncoding = encoding;
            this.fileStream = null;
            this.bufferMaxLine = 4096;
            bufferStartLine = 0;
            this.bufferRowList = null;
            this.Active = false;
            this.Eof = true;
            this.CurrentRowIndex = -1;
            this.CurrentRow = null;
            fieldNameDict = new Dictionary<string, int>();
            isMatchCase = false;
            ValueTrimMode = TextValueTrimMode.None;
        }
        ~TextTable() {
            this.Dispose(false);
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Close runs whether or not disposing is true, and the disposed flag makes repeated calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (this.disposed) return;
            if (disposing) {
            }
            Close();

            disposed = true;
        }
        private void CheckActive() {
            if (!this.Active) {
                throw new InvalidOperationException("数据表未打开");
            }
        }
        /// <summary>
        /// Keys are upper-cased unless matchCase is set, and when two fields share a key the first
        /// field's index is kept. GetFieldIndex upper-cases its argument the same way, which is why
        /// changing MatchCase rebuilds this dictionary while the table is open.
        /// </summary>
        private void BuildFieldIndexDict(bool matchCase) {
            this.fieldNameDict.Clear();
            foreach (var tableField in this.Fields) {
                string dictKey = matchCase ? tableField.Name : tableField.Name.ToUpper();
                if (!this.fieldNameDict.ContainsKey(dictKey)) {
                    this.fieldNameDict.Add(dictKey, tableField.Index);
                }
            }
        }

        [DataMemberAttribute]
        public string TableName { get; private set; }
        [DataMemberAttribute]
        public Encoding DataEncoding { get; private set; }
        [DataMemberAttribute]
        public long DataLength { get; private set; }
        protected IDictionary<int, TextLineInfo> DataPosition {
            get {
                return this.positionDict;
            }
            set {
                this.positionDict = value;
            }
        }

        protected Dictionary<string, int> FieldNameDict {
            get {
                return this.fieldNameDict;
            }
        }
        [DataMemberAttribute]
        public bool Active { get; private set; }

        [DataMemberAttribute]
        public int FieldCount {
            get {
                CheckActive();
                return this.Fields.Count;
            }
        }

        [DataMemberAttribute]
        public int RowCount { get; private set; }

        [DataMemberAttribute]
        public bool Bof {
            get {
                CheckActive();
                // True at row 0 and before the first row; on an empty table Open leaves
                // CurrentRowIndex at -1, so Bof and Eof are then both true.
                return CurrentRowIndex <= 0;
            }
        }
        [DataMemberAttribute]
        public bool Eof { get; private set; }

        IReadOnlyList<ITableFieldInfo> ITableView.Fields {
            get {
                return this.Fields;
            }
        }
        [DataMemberAttribute]
        public IReadOnlyList<TextField> Fields {
            get;
            protected set;
        }

        /// <summary>
        /// Moves the cursor as a side effect: an index at or past RowCount returns null and sets
        /// Eof, a negative one throws.
        /// </summary>
        public ITableRow this[int index] {
            get {
                this.Go(index);
                return CurrentRow;
            }
        }
        [DataMemberAttribute]
        public int CurrentRowIndex { get; private set; }

        public ITableRow CurrentRow { get; private set; }

        [DataMemberAttribute]
        public bool MatchCase {
            get {
                return this.isMatchCase;
            }
            set {
                this.isMatchCase = value;
                if (this.Active) {
                    BuildFieldIndexDict(value);
                }
            }
        }
        [DataMemberAttribute]
        public int BufferLineCount {
            get {
                return this.bufferMaxLine;
            }
            set {
                if (this.Active) {
                    throw new InvalidOperationException("数据表已打开");
                }
                this.bufferMaxLine = value;
            }
        }
        [DataMemberAttribute]
        public TextValueTrimMode ValueTrimMode { get; set; }
        protected FileStream FileStream {
            get {
                return this.fileStream;
            }
            set {
                this.fileStream = value;
            }
        }
        public void Open() {
            Open(0);
        }
        /// <summary>
        /// rowIndex is the first data row to load; it may be at or past RowCount, in which case the
        /// table opens positioned past the end.
        /// </summary>
        public void Open(int rowIndex) {
            if (rowIndex < 0) {
                throw new IndexOutOfRangeException("行序号超过范围");
            }
            if (!File.Exists(this.TableName)) {
                throw new InvalidOperationException("文件路径不存在");
            }

            // OpenPrepare must run first: it fills positionDict and opens fileStream, which every
            // later step reads.
            OpenPrepare();
            this.DataLength = fileStream.Length;
            // 读表定义 字段
            ReadField();
            // 读行(此时positionDict包涵所有行，可用于排序，过滤等)
            FillLineInfo();
            // 行末检查
            CheckFileEnd();
            // 行数
            this.RowCount = GetRowCount();
            this.Active = true;
            this.CurrentRowIndex = -1;
            // 字段序号
            BuildFieldIndexDict(isMatchCase);

            if (rowIndex < this.RowCount) {
                ReadBuffer(rowIndex);
                this.Go(rowIndex);
            } else {
                this.Eof = true;
                // The past-the-end position is RowCount, or -1 when there are no rows.
                this.CurrentRowIndex = this.RowCount > 0 ? this.RowCount : -1;
                this.CurrentRow = null;
                // Setting bufferStartLine to RowCount puts every valid row below it, so Go's
                // window test short-circuits into ReadBuffer before touching the still-null
                // bufferRowList.
                this.bufferStartLine = this.RowCount;
            }
        }
        protected virtual void OpenPrepare() {
            // positionDict is filled from FileHelper before the stream opens; FileShare.ReadWrite
            // lets other handles keep reading and writing the file while this one holds it, and
            // the stream uses a 1 MB buffer.
            positionDict = FileHelper.GetTextFileLinePosition(this.TableName);
            fileStream = new FileStream(this.TableName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024 * 1024);
        }
        protected abstract void ReadField();
        protected abstract int GetRowCount();
        protected virtual void FillLineInfo() {
        }
        protected virtual void CheckFileEnd() {
        }
        protected abstract int GetDataStartLineNo();

        /// <summary>
        /// Reads any line of the file, header lines included, by its line number and decodes it
        /// without its trailing CR LF or LF.
        /// </summary>
        protected string ReadLine(int lineIndex) {
            if (lineIndex < 0 || lineIndex >= this.positionDict.Count) {
                throw new IndexOutOfRangeException("序号超过范围" + this.positionDict.Count.ToString());
            }
            TextLineInfo lineInfo = this.positionDict[lineIndex];
            byte[] buff = new byte[lineInfo.Length];
            this.fileStream.Seek(lineInfo.Position, SeekOrigin.Begin);
            int readed = this.fileStream.Read(buff, 0, buff.Length);
            int realLen = CheckLineLength(buff, 0, readed);
            return this.DataEncoding.GetString(buff, 0, realLen);
        }
        /// <summary>
        /// Sums the stored lengths of lineCount consecutive lines from lineIndex, giving the byte
        /// span that ReadBuffer reads in one call from the first line's position.
        /// </summary>
        private int GetLineLength(int lineIndex, int lineCount) {
            if (lineIndex < 0 || lineIndex >= this.positionDict.Count) {
                throw new IndexOutOfRangeException("序号超过范围" + this.positionDict.Count.ToString());
            }
            int length = 0;
            for (int ix = 0; ix < lineCount; ix++) {
                length += this.positionDict[lineIndex + ix].Length;
            }
            return length;
        }
        /// <summary>
        /// Strips one trailing line ending: CR LF removes 2 bytes, a lone LF removes 1, anything
        /// else removes nothing; e.g. the bytes "ab\r\n" give a length of 2.
        /// </summary>
        private int CheckLineLength(byte[] buffer, int pos, int length) {
            if (length >= 2 && buffer[pos + length - 2] == 0x0d && buffer[pos + length - 1] == 0x0a) {
                return length - 2;
            } else if (length >= 1 && buffer[pos + length - 1] == 0x0a) {
                return length - 1;
            } else {
                return length;
            }
        }
        /// <summary>
        /// Called concurrently from ReadBuffer's Parallel.For; each call builds its own row from
        /// its own slice of the shared buffer.
        /// </summary>
        protected virtual ITableRow CreateRow(int rowIndex, byte[] buffer, int pos, int length) {
            TextRow row = new TextRow(rowIndex, this.Fields);
            row.Table = this;
            row.FillValue(this.DataEncoding.GetString(buffer, pos, length));
            return row;
        }
        private void ReadBuffer(int rowIndex) {
            // 检查行号范围
            if (rowIndex < 0 || rowIndex >= this.RowCount) {
                throw new IndexOutOfRangeException("序号超过范围" + this.RowCount.ToString());
            }
            // Example: with RowCount 10000, a block size of 4096 and rowIndex 8000, only the 2000
            // remaining rows are read.
            int readLine = Math.Min(this.bufferMaxLine, this.RowCount - rowIndex);
            // Row numbers count data rows only; adding GetDataStartLineNo() skips the header lines
            // to reach the file line.
            TextLineInfo currLineInfo = this.positionDict[rowIndex + GetDataStartLineNo()];
            int readLen = GetLineLength(currLineInfo.LineIndex, readLine);

            // 读数据缓存，包括尾部换行符
            this.bufferData = new byte[readLen];
            this.fileStream.Seek(currLineInfo.Position, SeekOrigin.Begin);
            int readed = this.fileStream.Read(this.bufferData, 0, this.bufferData.Length);
            if (readed != readLen) {
                throw new InvalidDataException("记录号[" + rowIndex.ToString() + "]超出范围 当前位置" + currLineInfo.Position.ToString()
                    + "，尝试读取长度" + readLen.ToString() + "，实际读取长度" + readed.ToString());
            }
            this.bufferStartLine = rowIndex;
            this.bufferRowList = new ITableRow[readLine];
            try {
                // Each iteration writes only its own slot i of bufferRowList, so the rows are
                // parsed in parallel without locking.
                Parallel.For(0, readLine, (i) => {
                    TextLineInfo lineInfo = this.positionDict[rowIndex + GetDataStartLineNo() + i];
                    // Offset of this line inside bufferData: its file position minus the position
                    // of the block's first line.
                    int pos = (int)(lineInfo.Position - currLineInfo.Position);
                    int len = CheckLineLength(bufferData, pos, lineInfo.Length);
                    this.bufferRowList[i] = CreateRow(i + rowIndex, this.bufferData, pos, len);
                });
            } catch (AggregateException ex) {
                // All parallel failures are folded into one InvalidDataException whose message
                // lists each inner exception's type, source and full text.
                StringBuilder sbError = new StringBuilder();
                foreach (Exception exIn in ex.InnerExceptions) {
                    sbError.AppendLine(string.Format("Exception type {0} from {1}", exIn.GetType(), exIn.Source));
                    sbError.AppendLine(exIn.ToString());
                }
                throw new InvalidDataException(sbError.ToString());
            }
        }
        /// <summary>
        /// Only the stream and Active are reset; the cursor, buffer and RowCount keep their values,
        /// and cursor moves then fail CheckActive.
        /// </summary>
        public void Close() {
            if (this.fileStream != null) {
                this.fileStream.Close();
                this.fileStream = null;
            }
            this.Active = false;
        }
        /// <summary>
        /// Upper-cases fieldName the same way BuildFieldIndexDict built its keys unless MatchCase
        /// is set; unknown names give -1, and before Open the dictionary is empty, so every name
        /// does.
        /// </summary>
        public int GetFieldIndex(string fieldName) {
            string dictKey = this.isMatchCase ? fieldName : fieldName.ToUpper();
            int index = -1;
            if (this.fieldNameDict.TryGetValue(dictKey, out index)) {
                return index;
            }
            return -1;
        }
        public ITableFieldInfo GetFieldInfo(int columnIndex) {
            CheckActive();
            return this.Fields[columnIndex];
        }
        public ITableFieldInfo GetFieldInfo(string fieldName) {
            int index = GetFieldIndex(fieldName);
            return index < 0 ? null : GetFieldInfo(index);
        }
        public ITableValue GetFieldValue(int fieldIndex) {
            return this.CurrentRow[fieldIndex];
        }
        public ITableValue GetFieldValue(string fieldName) {
            int index = GetFieldIndex(fieldName);
            return index < 0 ? null : GetFieldValue(index);
        }
        public void Go(int rowIndex) {
            CheckActive();
            if (rowIndex >= 0 && rowIndex < this.RowCount) {
                // 满足时读缓冲
                if (rowIndex < this.bufferStartLine || rowIndex >= this.bufferStartLine + this.bufferRowList.Length) {
                    ReadBuffer(rowIndex);
                }
                this.Eof = false;
                this.CurrentRowIndex = rowIndex;
                this.CurrentRow = this.bufferRowList[rowIndex - this.bufferStartLine];
            } else {
                if (rowIndex < 0) {
                    this.Eof = true;
                    throw new IndexOutOfRangeException("序号超过范围" + this.RowCount.ToString());
                }
                // An index at or past RowCount parks the cursor at RowCount with no row instead of
                // throwing, which is how Next reaches Eof.
                this.Eof = true;
                this.CurrentRowIndex = this.RowCount;
                this.CurrentRow = null;
            }
        }
        public void First() {
            Go(0);
        }
        public void Last() {
            // On an empty table this is Go(-1), which throws.
            Go(this.RowCount - 1);
        }
        public void Prior() {
            // Prior from row 0 calls Go(-1), which sets Eof and throws.
            Go(this.CurrentRowIndex - 1);
        }
        public void Next() {
            Go(this.CurrentRowIndex + 1);
        }
    }
}
