using System;
using System.IO;
using Xunit;

namespace OStudioFramework.Tests
{
    /// <summary>
    /// The rules of OStudioUtils that renaming, saving, the recent lists and the plugin list rest on.
    /// </summary>
    public class OStudioUtilsTests
    {
        /// <summary>Names given to solutions and elements on rename and on "Save solution as".</summary>
        [Fact]
        public void IsNameValidAcceptsLettersDigitsHyphensUnderscoresAndSpacesOnly()
        {
            Assert.True(OStudioUtils.IsNameValid("Model_2"));
            Assert.True(OStudioUtils.IsNameValid("My model"));
            Assert.True(OStudioUtils.IsNameValid("plant-a"));
            Assert.False(OStudioUtils.IsNameValid("2Model"));
            Assert.False(OStudioUtils.IsNameValid("A.B"));
            Assert.False(OStudioUtils.IsNameValid("a/b"));
            Assert.False(OStudioUtils.IsNameValid(string.Empty));
            Assert.False(OStudioUtils.IsNameValid(null));
        }

        /// <summary>Recent solutions, plugins and the last solution are stored relative to the program folder.</summary>
        [Fact]
        public void PathsUnderTheProgramFolderGoRelativeAndComeBackWhole()
        {
            string absolute = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "plugin.dll");
            string relative = OStudioUtils.TryGetRelativePath(absolute);
            Assert.Equal(Path.Combine("Plugins", "plugin.dll"), relative);
            Assert.Equal(absolute, OStudioUtils.TryGetAbsolutePath(relative));

            string elsewhere = Path.Combine(Path.GetTempPath(), "solution.osn");
            Assert.Equal(new[] { elsewhere, relative }, OStudioUtils.TryGetRelativePaths(new[] { elsewhere, absolute }));
            Assert.Equal(new[] { elsewhere, absolute }, OStudioUtils.TryGetAbsolutePaths(new[] { elsewhere, relative }));
        }

        [Fact]
        public void InvalidPathsComeBackUnchanged()
        {
            foreach (string path in new[] { null, string.Empty, "   ", "a\0b" })
            {
                Assert.False(OStudioUtils.IsFilePathValid(path));
                Assert.Equal(path, OStudioUtils.TryGetRelativePath(path));
                Assert.Equal(path, OStudioUtils.TryGetAbsolutePath(path));
            }
        }
    }
}
