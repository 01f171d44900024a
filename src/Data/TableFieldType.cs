/*
 * Provides the column kinds that TableFieldInfo and SchemaTableHelper use, exposing the four
 * shared instances Number, String, Float and General through static properties; only typeValue is
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace JalviRel.Data
{
    /// <summary>
    /// A fixed set of shared instances, compared by reference; the protected constructor lets
    /// subclasses add more. A serialized instance is read back as the shared one of its name.
    /// </summary>
    [DataContract]
    public class TableFieldType : IObjectReference
    {
        private static readonly TableFieldType typeNumber = new TableFieldType("Number");
        private static readonly TableFieldType typeString = new TableFieldType("String");
        private static readonly TableFieldType typeFloat = new TableFieldType("Float");
        private static readonly TableFieldType typeGeneral = new TableFieldType("General");
        [DataMember]
        private string typeValue;
        protected TableFieldType(string value)
        {
            typeValue = value;
        }

        /// <summary>
        /// Returns the kind's name, e.g. Float.
        /// </summary>
        public override string ToString()
        {
            return typeValue;
        }

        /// <summary>
        /// During deserialization the serializer asks for the real object. A name matching one of
        /// the four shared instances returns that instance, so reference comparisons such as those
        /// in TableFieldInfo's Type setter keep working; any other name keeps the deserialized
        /// object.
        /// </summary>
        object IObjectReference.GetRealObject(StreamingContext context)
        {
            foreach (var shared in new[] { typeNumber, typeString, typeFloat, typeGeneral })
            {
                if (shared.typeValue == typeValue) return shared;
            }
            return this;
        }

        public static TableFieldType Number
        {
            get
            {
                return typeNumber;
            }
        }
        public static TableFieldType String
        {
            get
            {
                return typeString;
            }
        }
        public static TableFieldType Float
        {
            get
            {
                return typeFloat;
            }
        }
        public static TableFieldType General
        {
            get
            {
                return typeGeneral;
            }
        }
    }
}
