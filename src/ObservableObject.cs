/*
 * Gives subclasses a PropertyChanged event and two ways to raise it. One takes a name; the other
 * takes a lambda such as () => Name and reads the property name from its member expression, so
 * renames are checked by the compiler.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace JalviRel
{
    /// <summary>
    /// 可观察对象，属性改变时发出通知
    /// </summary>
    [DataContract]
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps a handler removed on another thread between the
            // null test and the call from causing a null reference.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            PropertyInfo property = memberExpression == null ? null : memberExpression.Member as PropertyInfo;
            if (property == null)
            {
                // A lambda over a field or a method call yields no PropertyInfo and ends here.
                throw new ArgumentException("Argument is not a property", "propertyExpression");
            }

            RaisePropertyChanged(property.Name);
        }
    }
}
