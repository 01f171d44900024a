/*
 * Stores dynamic members by name in a dictionary of TValue and raises PropertyChanged on every
 * write. Dynamic reads and writes arrive through TryGetMember and TrySetMember. Writes funnel into
 * the indexer setter, which is where the event is raised. VerifyPropertyName checks dynamic names
 * first, then properties found by reflection, then custom descriptor properties.
 */
using System.Dynamic;
using System.Collections.Generic;
using System.Linq.Expressions;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace JalviRel
{
    /// <summary>
    /// 可观察的动态对象
    /// </summary>
    public class ObservableDynamicObject<TValue> : DynamicObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Values are stored by name; CopyValue replaces this dictionary with a copy of another
        /// object's.
        /// </summary>
        private Dictionary<string, TValue> valueDict;

        public ObservableDynamicObject()
        {
            valueDict = new Dictionary<string, TValue>();
        }

        /// <summary>
        /// 获取或设置动态对象属性的值(设置时如果不存在此属性, 则自动创建)
        /// </summary>
        public virtual TValue this[string propertyName]
        {
            get
            {
                // A missing name reads as default(TValue) and is not added, unlike the dynamic
                // read path, which fails for missing names.
                if (valueDict.ContainsKey(propertyName))
                {
                    return valueDict[propertyName];
                }
                else
                {
                    return default(TValue);
                }
            }

            set
            {
                // A null name makes the dictionary throw ArgumentNullException before any event is
                // raised.
                if (valueDict.ContainsKey(propertyName))
                {
                    valueDict[propertyName] = value; // 修改已存在的属性
                }
                else
                {
                    valueDict.Add(propertyName, value); // 添加不存在的属性
                }

                // Raised even when the new value equals the old one.
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// 检查是否存在指定的动态属性
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public bool DynamicPropertyExist(string propertyName)
        {
            return valueDict.ContainsKey(propertyName);
        }

        public virtual void CopyValue(ObservableDynamicObject<TValue> obj)
        {
            this.valueDict = new Dictionary<string, TValue>(obj.valueDict);
            // Takes over the other object's subscribers, replacing this object's own, and copies
            // its values into a dictionary of its own.
            this.PropertyChanged = obj.PropertyChanged;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Returning false leaves the missing member to the caller's binder, which for C#
            // dynamic code ends in a runtime binder error.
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
            // The cast throws if the value is not a TValue, and it also throws for a null value
            // when TValue is a value type; otherwise this returns true, so any member name is
            // accepted and created.
            this[binder.Name] = (TValue)value;
            return true;
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compiled out of callers built without DEBUG. A null or empty name passes; any other name
        /// must be a dynamic member, a public property found by reflection, or a property exposed
        /// through ICustomTypeDescriptor.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (this.DynamicPropertyExist(propertyName))
            {
                return;
            }

            // Verify that the property name matches a real, 
            // public, instance property on this object.
            Type type = this.GetType();

            if ((string.IsNullOrEmpty(propertyName) == false) && (type.GetProperty(propertyName) == null))
            {
                // 是否为自定义属性
                ICustomTypeDescriptor typeDescriptor = this as ICustomTypeDescriptor;
                if (typeDescriptor != null)
                {
                    // 在自定义属性中查找
                    if ((typeDescriptor.GetProperties().Cast<PropertyDescriptor>().Any(property => property.Name == propertyName)) == true)
                    {
                        return;
                    }
                }

                throw new ArgumentException("Property not found", propertyName);
            }
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Reads the event into a local first, so a handler removed on another thread between
            // the check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                // The name is extracted only when someone is subscribed.
                string propertyName = GetPropertyName(propertyExpression);
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // Only lambdas such as () => Name, whose body is a plain member access, pass here; a
            // field access then fails the PropertyInfo test below.
            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("Invalid argument", "propertyExpression");
            }

            PropertyInfo property = memberExpression.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("Argument is not a property", "propertyExpression");
            }

            return property.Name;
        }
        #endregion INotifyPropertyChanged 成员
    }
}
