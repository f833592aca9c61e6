/*
 * Checks two helpers: ToStringOrDefault turns null and empty collections into an empty string and
 * other collections into a count such as "3 items...", while MethodInfo throws for a lambda that
 * reads a property instead of calling a method.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Xunit;

namespace MvcDataTables.Tests
{
    public class DataTableExtensionsTests
    {
        [Fact]
        public void ToStringOrDefaultPrintsTextOrCollectionSize()
        {
            Assert.Equal("", ((object)null).ToStringOrDefault());
            Assert.Equal("abc", "abc".ToStringOrDefault());
            Assert.Equal("", new List<string>().ToStringOrDefault());
            Assert.Equal("2 items...", new List<Character> { new Character(), new Character() }.ToStringOrDefault());
            Assert.Equal("3 items...", new List<int> { 1, 2, 3 }.ToStringOrDefault());
        }

        [Fact]
        public void MethodInfoRefusesLambdaWhoseBodyIsNotACall()
        {
            Expression<Func<Episode, string>> property = e => e.Title;

            Assert.Throws<ArgumentNullException>(() => property.MethodInfo());
        }
    }
}
