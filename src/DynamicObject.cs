/*
 * DynamicObject subclass that stores its members in a string-keyed dictionary of TValue. Code
 * using dynamic can read, assign and delete members by name, and the indexer gives the same access
 * without dynamic. A missing name makes TryGetMember return false, so the runtime binder throws,
 * while the indexer returns default(TValue) instead.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace JalviRel
{
    /// <summary>
    /// 动态类型通常允许动态创建类型中的不可用成员。 
    /// 例如，访问web服务返回的XML时，使用动态类型最有用，因为web服务返回的对象并非都有预定义类型。
    /// https://docs.microsoft.com/zh-cn/dotnet/api/microsoft.csharp.runtimebinder.binderoperationkind?redirectedfrom=MSDN&view=net-5.0#values
    /// </summary>
    public class DynamicObject<TValue> : DynamicObject
    {
        private Dictionary<string, TValue> valueDict;

        public virtual TValue this[string propertyName]
        {
            get
            {
                TValue value;
                if (valueDict.TryGetValue(propertyName, out value))
                {
                    return value;
                }
                else
                {
                    return default(TValue);
                }
            }
            set
            {
                valueDict[propertyName] = value;
            }
        }

        /// <summary>
        /// 初始化保存动态属性的字典
        /// </summary>
        public DynamicObject()
        {
            valueDict = new Dictionary<string, TValue>();
        }

        public bool DynamicPropertyExist(string propertyName)
        {
            return valueDict.ContainsKey(propertyName);
        }

        public virtual void CopyValue(DynamicObject<TValue> obj)
        {
            // The values are copied into a new dictionary, so later changes through either object
            // stay with it.
            valueDict = new Dictionary<string, TValue>(obj.valueDict);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            // Returns the live key collection, not a snapshot, so adding or removing members while
            // enumerating it throws.
            return valueDict.Keys;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (valueDict.ContainsKey(binder.Name))
            {
                result = valueDict[binder.Name];
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // The cast throws InvalidCastException when value is not a TValue, for example when a
            // string is assigned on a DynamicObject<int>.
            valueDict[binder.Name] = (TValue)value;
            return true;
        }

        public override bool TryDeleteMember(DeleteMemberBinder binder)
        {
            return valueDict.Remove(binder.Name);
        }
    }
}
