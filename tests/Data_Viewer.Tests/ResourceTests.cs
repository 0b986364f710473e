using System.Collections;
using System.Linq;
using System.Resources;
using Xunit;

namespace Data_Viewer.Tests
{
    public class ResourceTests
    {
        // The SQL window's highlighting, the Excel logos (one glob of the project file) and the user
        // guide are read by these names.
        [Theory]
        [InlineData("Data_Viewer.SQL.xshd")]
        [InlineData("Data_Viewer.Resources.General.midalia_logo_300x58_transparent.png")]
        [InlineData("Data_Viewer.Resources.Datasly_User_Guide.pdf")]
        public void EmbeddedUnderTheNameTheCodeAsksFor(string name)
        {
            Assert.NotNull(typeof(GenerateFileName).Assembly.GetManifestResourceStream(name));
        }

        // Pack URIs (/Data_Viewer;component/Resources/...) find a WPF resource by its lower-case
        // path: the crash dialog's icon, the tree folders' static images (a miss throws at type
        // initialisation) and the pivot help picture.
        [Fact]
        public void PackImagesUnderThePathTheCodeAsksFor()
        {
            using (var reader = new ResourceReader(typeof(GenerateFileName).Assembly.GetManifestResourceStream("Data_Viewer.g.resources")))
            {
                var names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                Assert.Contains("resources/chartingdropdown/deleteseries.png", names);
                Assert.Contains("resources/nodeicons/folderopen.png", names);
                Assert.Contains("resources/nodeicons/hiddenfolderclosed.ico", names);
                Assert.Contains("resources/general/pivothelp.png", names);
            }
        }
    }
}
