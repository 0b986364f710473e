using Xunit;

namespace Data_Viewer.Tests
{
    public class ResourceTests
    {
        // The SQL window's highlighting, the Excel logos and the user guide are read by these names.
        [Theory]
        [InlineData("Data_Viewer.SQL.xshd")]
        [InlineData("Data_Viewer.Resources.General.midalia_logo_300x58_transparent.png")]
        [InlineData("Data_Viewer.Resources.General.midalia_logo_300x58_transparent_more.png")]
        [InlineData("Data_Viewer.Resources.Datasly_User_Guide.pdf")]
        public void EmbeddedUnderTheNameTheCodeAsksFor(string name)
        {
            Assert.NotNull(typeof(GenerateFileName).Assembly.GetManifestResourceStream(name));
        }
    }
}
