/*
 * Calls SafeDelete on a dataset whose top level holds group G, which contains X, beside a plain Y,
 * and checks that only Y is left at the top level.
 */
using System.Linq;
using Data_Viewer.Extensions;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using Xunit;

namespace Data_Viewer.Tests
{
    public class DatasetExtensionsTests
    {
        // Deleting a group deletes it with its inner variables and keeps the others.
        [Fact]
        public void SafeDeleteOfAGroupRemovesItWithItsVariables()
        {
            Variable inner = new Variable("X");
            GroupVariable group = new GroupVariable("G", inner);
            Dataset dataset = new Dataset("D", group, new Variable("Y"));

            dataset.SafeDelete(group);

            Assert.Equal(new[] { "Y" }, dataset.Variables.Select(v => v.Name).ToArray());
        }
    }
}
