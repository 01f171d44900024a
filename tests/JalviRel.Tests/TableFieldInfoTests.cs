/*
 * Checks TableFieldInfo's change notifications and the link between Type, StandardType and
 * IsNumeric, including after a DataContractSerializer round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using JalviRel.Data;
using Xunit;

namespace JalviRel.Tests
{
    public class TableFieldInfoTests
    {
        [Fact]
        public void ReportsEachChangedProperty()
        {
            var field = new TextField();
            var changed = new List<string>();
            field.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            field.Name = "Price";
            field.Type = TableFieldType.Float;
            field.Width = 12;

            // Setting Type also raises a notice for StandardType, which follows it, and Float maps
            // to double.
            Assert.Equal(new[] { "Name", "Type", "StandardType", "Width" }, changed);
            Assert.Equal(typeof(double), field.StandardType);
            Assert.True(field.IsNumeric);
        }

        [Fact]
        public void TheStandardTypeAndIsNumericFollowTheType()
        {
            var field = new TableFieldInfo();
            Assert.Equal(typeof(string), field.StandardType);

            field.Type = TableFieldType.Number;
            Assert.True(field.IsNumeric);
            field.Type = TableFieldType.String;
            Assert.False(field.IsNumeric);
            // Going back to String clears IsNumeric and restores string as the standard type.
            Assert.Equal(typeof(string), field.StandardType);

            field.Type = TableFieldType.Number;
            var serializer = new DataContractSerializer(typeof(TableFieldInfo));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, field);
                stream.Position = 0;
                var back = (TableFieldInfo)serializer.ReadObject(stream);
                // The deserialized copy reports int and numeric for Number, which agrees with its
                // Type.
                Assert.Equal(new object[] { TableFieldType.Number, typeof(int), true }, new object[] { back.Type, back.StandardType, back.IsNumeric });
            }
        }
    }
}
