using System;

namespace JalviRel.Data
{
    /// <summary>
    /// A fixed set of shared instances, compared by reference; the protected constructor lets
    /// subclasses add more.
    /// </summary>
    public class TableFieldType
    {
        /// <summary>
        /// These singletons are what make the == checks against Number, String, Float and General
        /// work.
        /// </summary>
        private static readonly TableFieldType typeNumber = new TableFieldType("Number");
        private static readonly TableFieldType typeString = new TableFieldType("String");
        private static readonly TableFieldType typeFloat = new TableFieldType("Float");
        private static readonly TableFieldType typeGeneral = new TableFieldType("General");
        private string typeValue;
        protected TableFieldType(string value)
        {
            typeValue = value;
        }

        /// <summary>
        /// Gives the type's name, such as "Float".
        /// </summary>
        public override string ToString()
        {
            return typeValue;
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
