/*
 * Checks that IconConfigService saves icon mappings to disk, and that deleting a mapping falls
 * back to a default icon. A fresh temp data folder gives each test empty storage.
 */
using System;
using System.IO;
using ME_Game_Servers_Blocker.Services;
using Xunit;

namespace ME_Game_Servers_Blocker.Tests
{
    public class IconConfigServiceTests
    {
        private const string RULE = "Block Valorant ME Server by Callelor";

        public IconConfigServiceTests()
        {
            // On Linux, LocalApplicationData comes from XDG_DATA_HOME, which must exist.
            string dataHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }

        [Fact]
        public void SavedIcon_IsReadBackByAnotherInstance_UntilDeleted()
        {
            new IconConfigService().SaveIconPath(RULE, "/icons/valorant.png");

            // A separate instance proves the mapping was read from disk, not from memory.
            var afterRestart = new IconConfigService();
            Assert.Equal("/icons/valorant.png", afterRestart.GetIconPath(RULE));

            afterRestart.DeleteIconMapping(RULE);
            Assert.Equal("/icons/Default_icon.png", new IconConfigService().GetIconPath(RULE));
        }
    }
}
