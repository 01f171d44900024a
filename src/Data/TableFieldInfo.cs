/*
 * Holds the description of one table column: name, kind, width, precision, scale and column
 * position, plus a derived .NET type and a numeric flag. Every setter raises a change notification
 * through ObservableObject, and the members marked DataMember are serialized as a data contract.
 * Setting Type rewrites StandardType and IsNumeric, so code that wants a different StandardType,
 * as SchemaTableHelper does, must assign it after Type.
 */
using System;
using System.Runtime.Serialization;

namespace JalviRel.Data
{
    /// <summary>
    /// 表字段信息
    /// </summary>
    [DataContract]
    public class TableFieldInfo : ObservableObject, ITableFieldInfo
    {
        #region 私有字段

        private string _name;
        private TableFieldType _type;
        private UInt16 _width;
        private UInt16 _precision;
        private UInt16 _scale;
        private Int32 _index;
        private Type _standardType;
        #endregion

        /// <summary>
        /// 字段的最大的宽度
        /// </summary>
        public const UInt16 MaxWidth = 65535;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public TableFieldInfo()
        {
            // Assigned to the fields directly, bypassing the Type setter, with the StandardType
            // that the setter gives for String.
            this._type = TableFieldType.String;
            this._standardType = typeof(string);
            this._width = 10;
            this._precision = 0;
            this._scale = 0;
            this._index = 0;
            IsNumeric = false;
        }
        #endregion

        #region 公共属性

        /// <summary>
        /// 字段名称
        /// </summary>
        [DataMember]
        public virtual string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        /// <summary>
        /// 字段类型
        /// </summary>
        [DataMember]
        public virtual TableFieldType Type
        {
            get { return this._type; }
            set
            {
                this._type = value;
                // The Type notification goes out before StandardType and IsNumeric are updated, so
                // a listener on Type still sees the old derived values.
                this.RaisePropertyChanged(() => this.Type);
                IsNumeric = false;
                // Kinds are compared by reference, which works because TableFieldType hands out
                // shared instances: Number maps to int, Float to double, General to byte[], and
                // String or any other instance to string; only Number and Float set IsNumeric.
                if (this.Type == TableFieldType.String) _standardType = typeof(string);
                else if (this.Type == TableFieldType.Number)
                {
                    _standardType = typeof(int);
                    IsNumeric = true;

                }
                else if (this.Type == TableFieldType.Float)
                {
                    _standardType = typeof(double);
                    IsNumeric = true;
                }
                else if (this.Type == TableFieldType.General) _standardType = typeof(byte[]);
                else _standardType = typeof(string);
                // StandardType changes through its backing field above, so its single notification
                // is raised here, after the branch.
                this.RaisePropertyChanged(() => this.StandardType);
            }
        }
        /// <summary>
        /// 字段宽度
        /// </summary>
        [DataMember]
        public virtual UInt16 Width
        {
            get { return this._width; }
            set
            {
                this._width = value;
                this.RaisePropertyChanged(() => this.Width);
            }
        }
        /// <summary>
        /// 精度
        /// </summary>
        [DataMember]
        public virtual UInt16 Precision
        {
            get { return this._precision; }
            set
            {
                this._precision = value;
                this.RaisePropertyChanged(() => this.Precision);
            }
        }

        /// <summary>
        /// 小数位数
        /// </summary>
        [DataMember]
        public virtual UInt16 Scale
        {
            get { return this._scale; }
            set
            {
                this._scale = value;
                this.RaisePropertyChanged(() => this.Scale);
            }
        }

        /// <summary>
        /// 所在的列索引
        /// </summary>
        [DataMember]
        public Int32 Index
        {
            get { return this._index; }
            set
            {
                this._index = value;
                this.RaisePropertyChanged(() => this.Index);
            }
        }

        /// <summary>
        /// 标准类型
        /// <remarks>A runtime Type is no data contract type, so it is not serialized; the Type
        /// setter gives it again when the field is read back.</remarks>
        /// </summary>
        [IgnoreDataMember]
        public virtual Type StandardType
        {
            get { return this._standardType; }
            set
            {
                // A value set here stays until the next Type assignment replaces it; IsNumeric
                // does not change along with it.
                this._standardType = value;
                this.RaisePropertyChanged(() => this.StandardType);
            }
        }

        /// <summary>
        /// 是否是数值
        /// </summary>
        [DataMember]
        public bool IsNumeric { get; protected set; }

        #endregion

        #region 重写方法

        /// <summary>
        /// 返回表示当前对象的字符串
        /// </summary>
        /// <returns>返回字段的名称</returns>
        public override string ToString()
        {
            // Returns null when no name has been set.
            return this.Name;
        }

        #endregion
    }
}
