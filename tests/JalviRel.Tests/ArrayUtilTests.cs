/*
 * Checks ArrayUtil's deep clone, resize and join with xUnit facts. The clone test changes the
 * copy's child and expects the original tree unchanged. NotSerializable lacks [Serializable], so
 * cloning it is expected to raise a SerializationException.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace JalviRel.Tests
{
    public class ArrayUtilTests
    {
        [Serializable]
        private class Node
        {
            public string Name;
            public List<Node> Children = new List<Node>();
        }

        [Fact]
        public void ClonesResizesAndJoins()
        {
            var root = new Node { Name = "root" };
            root.Children.Add(new Node { Name = "leaf" });
            var copy = (Node)ArrayUtil.Clone(root);
            copy.Children[0].Name = "changed";
            Assert.Equal("leaf", root.Children[0].Name);

            // Growing pads with zeros ({1,2} to {1,2,0,0}); shrinking drops the tail.
            var grown = (int[])ArrayUtil.ReDim(new[] { 1, 2 }, 4);
            Assert.Equal(new[] { 1, 2, 0, 0 }, grown);
            Assert.Equal(new[] { 1 }, (int[])ArrayUtil.ReDim(grown, 1));

            Assert.Equal("a;b;c", ArrayUtil.ToString(new[] { "a", "b", "c" }, ";"));
            Assert.Equal("a", ArrayUtil.ToString(new[] { "a" }));
        }

        [Fact]
        public void ReDimKeepsTheSameLengthAndRejectsBadInput()
        {
            var array = new[] { 1, 2 };
            // The same length returns the very same instance, not a copy. A length of 0 and a
            // two-dimensional array are both rejected.
            Assert.Same(array, ArrayUtil.ReDim(array, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => ArrayUtil.ReDim(array, 0));
            Assert.Throws<ArgumentException>(() => ArrayUtil.ReDim(new int[1, 1], 2));
        }

        private class NotSerializable
        {
        }

        [Fact]
        public void CloneOfAnUnserializableObjectThrows()
        {
            Assert.ThrowsAny<System.Runtime.Serialization.SerializationException>(() => ArrayUtil.Clone(new NotSerializable()));
        }
    }
}
