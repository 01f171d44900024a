/*
 * Describes how one column of a text table is cut from and written to a line: alignment, padding
 * with a fill character, the separator that ends its value and an optional enclosing character,
 * all serialized as data-contract members.
 */
using System.Runtime.Serialization;

namespace JalviRel.Data {
    [DataContractAttribute()]
    public class TextField : TableFieldInfo {
        public TextField() : base() {
            this.RightAlign = false;
            this.NeedPadding = false;
            this.PaddingChar = ' ';
            this.SplitChar = default(char?);
            this.ValueEnclosedChar = default(char?);
        }
        [DataMemberAttribute]
        public bool RightAlign { get; set; }
        [DataMemberAttribute]
        public bool NeedPadding { get; set; }
        [DataMemberAttribute]
        public char PaddingChar { get; set; }
        [DataMemberAttribute]
        public char? SplitChar { get; set; }
        [DataMemberAttribute]
        public char? ValueEnclosedChar { get; set; }
    }
}
