/*
 * Stores one field value as a string and converts it on demand: the numeric getters parse the
 * string and fall back to 0 when parsing fails, and the setters turn their input back into a
 * string. The constructor strips the column's enclosing character from raw input.
 * CreateFormattedString does the reverse for output, applying padding or enclosing and then the
 * separator, so a row is written by calling it on each value in order.
 */
using System;
using System.Linq;
using System.Text;

namespace JalviRel.Data {
    public class TextValue : ITextValue {
        private readonly TextField column;

        private string strValue;
        public TextValue(string oriValue, TextField colDef) {
            this.column = colDef;
            if (oriValue == null || oriValue == string.Empty) {
                strValue = string.Empty;
            } else {
                // Strips one enclosing character from each end that has one; with '"', a quoted ab
                // gives ab, ab with only an opening quote also gives ab, and a lone quote gives an
                // empty string. The length-1 test comes first because a single enclosing character
                // matches both the first and last test, and Substring(1, -1) would throw.
                if (this.column.ValueEnclosedChar != null) {
                    // 去掉开闭字符
                    int len = oriValue.Length;
                    if (len == 1 && oriValue[0] == this.column.ValueEnclosedChar) {
                        strValue = string.Empty;
                    } else if (len == 2 && oriValue[0] == this.column.ValueEnclosedChar && oriValue[1] == this.column.ValueEnclosedChar) {
                        strValue = string.Empty;

                    } else if (oriValue[0] == this.column.ValueEnclosedChar && oriValue[len - 1] == this.column.ValueEnclosedChar) {
                        strValue = oriValue.Substring(1, oriValue.Length - 2);
                    } else if (oriValue[0] == this.column.ValueEnclosedChar) {
                        strValue = oriValue.Substring(1);
                    } else if (oriValue[len - 1] == this.column.ValueEnclosedChar) {
                        strValue = oriValue.Substring(0, oriValue.Length - 1);
                    } else {
                        strValue = oriValue;
                    }
                } else {
                    strValue = oriValue;
                }
            }
        }

        public virtual bool AsBoolean {
            get {
                throw new NotSupportedException();
            }
            set {
                throw new NotSupportedException();
            }
        }
        public virtual byte AsByte {
            get {
                // Takes the first character's code truncated to a byte; an empty value reads as a
                // space (32).
                return (byte)this.AsChar;
            }
            set {
                this.strValue = new string((char)value, 1);
            }
        }
        public virtual char AsChar {
            get {
                return this.strValue.Length > 0 ? this.strValue[0] : ' ';
            }
            set {
                this.strValue = new string(value, 1);
            }
        }

        public virtual int AsInteger {
            get {
                int v = 0;
                // TryParse uses the current culture and leaves v at 0 on failure, so non-numeric
                // text reads as 0.
                int.TryParse(this.strValue, out v);
                return v;
            }
            set {
                this.strValue = value.ToString();
            }
        }

        public virtual string AsString {
            get {
                return this.strValue;
            }
            set {
                // Values longer than the column's Width are cut to Width characters, e.g. width 3
                // turns "abcde" into "abc"; no other setter applies Width.
                if (value == null) {
                    this.strValue = string.Empty;
                } else if (value.Length <= column.Width) {
                    this.strValue = value;
                } else {
                    this.strValue = value.Substring(0, column.Width);
                }
            }
        }
        public virtual double AsDouble {
            get {
                double v = 0;
                double.TryParse(this.strValue, out v);
                return v;
            }
            set {
                this.strValue = StringUtil.FloatToString(value, this.column.Scale);
            }
        }
        public virtual long AsInt64 {
            get {
                long v = 0;
                long.TryParse(this.strValue, out v);
                return v;
            }
            set {
                this.strValue = value.ToString();
            }
        }
        public virtual byte[] AsRaw {
            get {
                return EncodingExtend.Default.GetBytes(this.strValue);
            }
            set {
                throw new NotSupportedException();
            }
        }
        public ITableFieldInfo Column {
            get {
                return this.column;
            }
        }
        public string FormattedString {
            get {
                StringBuilder sb = new StringBuilder();
                CreateFormattedString(sb);
                return sb.ToString();
            }
        }
        public override string ToString() {
            return this.AsString;
        }

        public void CreateFormattedString(StringBuilder sb) {
            // Padding replaces enclosing, so a padded field is never wrapped in its enclosing
            // character. Example: width 5, pad '0', right-aligned, value "42" gives "00042"; a
            // value longer than Width is written in full.
            if (this.column.NeedPadding) {
                int len = this.column.Width - this.strValue.Length;
                if (this.column.RightAlign) {
                    if (len > 0) {
                        sb.Append(this.column.PaddingChar, len);
                    }
                    sb.Append(this.strValue);
                } else {
                    sb.Append(this.strValue);
                    if (len > 0) {
                        sb.Append(this.column.PaddingChar, len);
                    }
                }
            } else {
                if (this.column.ValueEnclosedChar != null) {
                    sb.Append(this.column.ValueEnclosedChar);
                    sb.Append(this.strValue);
                    sb.Append(this.column.ValueEnclosedChar);
                } else {
                    sb.Append(this.strValue);
                }
            }
            // The separator follows every value that has one, including the last column of a line.
            if (this.column.SplitChar != null) {
                sb.Append(this.column.SplitChar);
            }
        }
    }
}
