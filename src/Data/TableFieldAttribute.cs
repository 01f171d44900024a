/*
 * Attribute naming the table field that a field or property maps to, along with its
 * TableFieldType; the one-argument constructor uses String. Each member takes one, and subclasses
 * inherit it.
 */
using System;

namespace JalviRel.Data
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class TableFieldAttribute : System.Attribute
    {
        public TableFieldAttribute(string name) : this(name, TableFieldType.String)
        {
        }
        public TableFieldAttribute(string name, TableFieldType type)
        {
            this.FieldName = name;
            this.FieldType = type;
        }
        public string FieldName { get; private set; }
        public TableFieldType FieldType { get; private set; }
    }
}
