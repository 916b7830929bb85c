using System;
using Xunit;

namespace OStudioFramework.Tests
{
    /// <summary>
    /// How project files are recognised (on the command line and in the open dialog) from the
    /// attributes of the project classes, and the feature attribute's check.
    /// </summary>
    public class AttributesTests
    {
        [OStudioFileExtension("proj")]
        [OStudioFileFilter("OStudio Project(*.proj)|*.proj")]
        private class BaseProject { }

        private class PluginProject : BaseProject { }

        [OStudioFileExtension("ltp")]
        private class OwnExtensionProject : BaseProject { }

        [Fact]
        public void FileExtensionAndFilterAreInheritedUnlessRedeclared()
        {
            Assert.Equal("proj", OStudioUtils.GetAttributeFileExtension(typeof(PluginProject)));
            Assert.Equal("OStudio Project(*.proj)|*.proj", OStudioUtils.GetAttributeFileFilter(typeof(PluginProject)));
            Assert.Equal("ltp", OStudioUtils.GetAttributeFileExtension(typeof(OwnExtensionProject)));
            Assert.Equal(string.Empty, OStudioUtils.GetAttributeFileExtension(typeof(object)));
            Assert.Equal(string.Empty, OStudioUtils.GetAttributeFileFilter(typeof(object)));
        }

        [Fact]
        public void FeatureAttributeTakesOnlyAnEnum()
        {
            Assert.Equal(OStudioFeatures.KnowledgeBase, new OStudioFeatureAttribute(OStudioFeatures.KnowledgeBase).Feature);
            Assert.Throws<NotSupportedException>(() => new OStudioFeatureAttribute("KnowledgeBase"));
        }
    }
}
