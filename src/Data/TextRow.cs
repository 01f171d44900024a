/*
 * Holds one parsed line of a text table as an array of TextValue, one per column. FillValue walks
 * the line left to right, cutting each field at its column's separator, trimming it by the owning
 * table's trim mode and wrapping it in a TextValue. CreateFormattedString writes the values back
 * in the same column order. Lookups by name go through the owning TextTable's name index when
 * Table is set, otherwise through a linear, case-sensitive scan of the column list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JalviRel.Data {
    public class TextRow : ITextRow {

        private readonly int rowIndex;
        private readonly IReadOnlyList<TextField> colList;
        /// <summary>
        /// Sized to the column count at construction; slots stay null until FillValue runs, so the
        /// indexers return null before then.
        /// </summary>
        private readonly TextValue[] valueList;
        public TextRow(int index, IReadOnlyList<TextField> columnList) {
            this.rowIndex = index;
            this.colList = columnList;
            this.valueList = new TextValue[columnList.Count];
        }
        public TextValue this[int i] {
            get {
                return this.valueList[i];
            }
        }
        ITableValue ITableRow.this[int i] {
            get {
                return this.valueList[i];
            }
        }
        public ITableValue this[string fieldName] {
            get {
                int index = -1;
                // 通过数据表快速取序号
                if (this.Table != null) {
                    // The table's index is case-insensitive unless its MatchCase is set, so this
                    // path may match names that the linear scan below would not.
                    index = this.Table.GetFieldIndex(fieldName);
                } else {
                    // 无数据表
                    for (int ix = 0; ix < colList.Count; ix++) {
                        if (colList[ix].Name == fieldName) {
                            index = ix;
                            break;
                        }
                    }
                }
                if (index >= 0) {
                    return this.valueList[index];
                }
                throw new ArgumentException("字段名" + fieldName + "不存在");
            }
        }

        ITableView ITableRow.Table {
            get {
                return this.Table;
            }
        }

        public TextTable Table { get; set; }

        public bool ContainsKey(string key) {
            // Without an owning table this returns false even when a column of that name exists.
            return this.Table != null ? this.Table.GetFieldIndex(key) >= 0 : false;
        }

        public int Count {
            get {
                return this.valueList.Length;
            }
        }

        public int RowNo {
            get {
                return this.rowIndex;
            }
        }

        public void FillValue(string line) {
            bool isEmptyLine = string.IsNullOrEmpty(line);
            int pos = 0;
            int sepIndex = 0;
            string currValue = string.Empty;
            // pos is the character offset where the next field starts, and each field consumes up
            // to and including its separator. Example: line "a,,b" with three comma-separated
            // columns gives "a", then "" (separator found at pos), then "b" (no separator left, so
            // the rest of the line).
            for (int ix = 0; ix < this.colList.Count; ix++) {
                if (isEmptyLine) {
                    currValue = string.Empty;
                } else {
                    if (pos < line.Length) {
                        if (this.colList[ix].SplitChar.HasValue) {
                            sepIndex = line.IndexOf(this.colList[ix].SplitChar.Value, pos);
                            if (sepIndex >= 0) {
                                if (sepIndex == pos)
                                    currValue = string.Empty;
                                else
                                    currValue = line.Substring(pos, sepIndex - pos);
                                pos = sepIndex + 1;
                            } else {
                                currValue = line.Substring(pos);
                                pos = line.Length;
                            }
                        } else {
                            // A column without a separator takes the rest of the line, so every
                            // later column gets an empty value.
                            currValue = line.Substring(pos);
                            pos = line.Length;
                        }
                    } else {
                        currValue = string.Empty;
                    }
                }

                // Empty values skip trimming; the trim mode is read from the table again for each
                // field.
                if (this.Table != null && currValue != string.Empty) {
                    if (this.Table.ValueTrimMode == TextValueTrimMode.All) {
                        currValue = currValue.Trim();
                    } else if (this.Table.ValueTrimMode == TextValueTrimMode.Left) {
                        currValue = currValue.TrimStart();
                    } else if (this.Table.ValueTrimMode == TextValueTrimMode.Right) {
                        currValue = currValue.TrimEnd();
                    }
                }
                this.valueList[ix] = CreateValue(currValue, colList[ix]);
            }
        }

        protected virtual TextValue CreateValue(string value, TextField field) {
            return new TextValue(value, field);
        }

        public void CreateFormattedString(StringBuilder sb) {
            foreach (var item in valueList) {
                item.CreateFormattedString(sb);
            }
        }
    }
}
