/*
 * Tests FirewallService against a netsh stub that is put first on PATH. The stub keeps its
 * firewall state as JSON in the file named by NETSH_STATE. Each test gets its own temp state file,
 * either leaves it empty or seeds it, and then calls the service. Results are checked through the
 * service's own queries or by reading the JSON back directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using ME_Game_Servers_Blocker.Services;
using Xunit;

namespace ME_Game_Servers_Blocker.Tests
{
    /// <summary>
    /// Runs FirewallService against stubs/netsh, with a fresh firewall state file for each test.
    /// </summary>
    public class FirewallServiceTests
    {
        private const string ALL_RULE = "Block All ME Servers by Callelor";
        private const string GAME_RULE = "Block Valorant ME Server by Callelor";
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own freshly
        /// created, empty temp file.
        /// </summary>
        private readonly string _statePath = Path.GetTempFileName();
        private readonly FirewallService _firewallService = new FirewallService();

        public FirewallServiceTests()
        {
            // Goes five directories up from the test output folder to reach the repository's stubs
            // directory.
            string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide and this constructor runs for every test, so the stubs folder
            // is prepended only once.
            if (!path.StartsWith(stubs))
            {
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
            }
            // This is set per instance, so the stub reads and writes only this test's state file.
            Environment.SetEnvironmentVariable("NETSH_STATE", _statePath);
        }

        /// <summary>
        /// Reads the raw rules array from the state file without going through the service, so the
        /// test can check fields the service does not expose.
        /// </summary>
        private JsonElement[] Rules()
        {
            return JsonDocument.Parse(File.ReadAllText(_statePath)).RootElement.GetProperty("rules").EnumerateArray().ToArray();
        }

        [Fact]
        public void AddGame_CreatesEnabledRuleForTheProgram()
        {
            _firewallService.DeleteRule(GAME_RULE);
            _firewallService.AddRuleWithPath(GAME_RULE, "/games/Riot Games/VALORANT.exe");

            // The tuple is (exists, enabled), as the disabled and deleted cases below show.
            Assert.Equal((true, true), _firewallService.CheckRuleStatus(GAME_RULE));
            Assert.Equal("/games/Riot Games/VALORANT.exe", _firewallService.GetRulePath(GAME_RULE));
            // Each entry is the name, the program path and that path's parent directory.
            Assert.Equal(new[] { (GAME_RULE, "/games/Riot Games/VALORANT.exe", "/games/Riot Games") }, _firewallService.GetAllMERules());
        }

        [Fact]
        public void BlockAndUnblock_FollowEnableRule()
        {
            _firewallService.AddRuleWithPath(GAME_RULE, "/games/game.exe");

            _firewallService.EnableRule(GAME_RULE, false);
            Assert.Equal((true, false), _firewallService.CheckRuleStatus(GAME_RULE));

            _firewallService.EnableRule(GAME_RULE, true);
            Assert.Equal((true, true), _firewallService.CheckRuleStatus(GAME_RULE));
        }

        [Fact]
        public void Delete_RemovesTheRule_AndAMissingRuleIsNoError()
        {
            _firewallService.AddRuleWithPath(GAME_RULE, "/games/game.exe");

            _firewallService.DeleteRule(GAME_RULE);
            // The second delete targets a rule that is already gone and must not throw.
            _firewallService.DeleteRule(GAME_RULE);

            Assert.False(_firewallService.RuleExists(GAME_RULE));
            Assert.Equal((false, false), _firewallService.CheckRuleStatus(GAME_RULE));
        }

        [Fact]
        public void Start_EnsuresOneAllProgramsRule_AndRefreshesOnlyTheAppsRanges()
        {
            // Seeds the app's game rule and a foreign rule, both holding the same placeholder
            // range.
            File.WriteAllText(_statePath, "{\"state\": \"ON\", \"rules\": [" +
                "{\"name\": \"" + GAME_RULE + "\", \"dir\": \"out\", \"action\": \"block\", \"enabled\": true, \"program\": \"\", \"remoteip\": \"192.0.2.0/24\"}," +
                "{\"name\": \"Other rule\", \"dir\": \"out\", \"action\": \"block\", \"enabled\": true, \"program\": \"\", \"remoteip\": \"192.0.2.0/24\"}]}");

            _firewallService.EnsureRuleExists(ALL_RULE);
            // Calling it a second time must not create a duplicate rule.
            _firewallService.EnsureRuleExists(ALL_RULE);
            _firewallService.UpdateAllRulesIPs();

            var allRules = Rules().Where(rule => rule.GetProperty("name").GetString() == ALL_RULE).ToArray();
            Assert.Single(allRules);
            Assert.Equal("", _firewallService.GetRulePath(ALL_RULE));
            string meRanges = allRules[0].GetProperty("remoteip").GetString();
            Assert.NotEqual("192.0.2.0/24", meRanges);
            // The rules are in order: the updated game rule, the untouched foreign rule, then the
            // newly appended all-programs rule, which carries the same ranges as the game rule.
            Assert.Equal(new[] { meRanges, "192.0.2.0/24", meRanges }, Rules().Select(rule => rule.GetProperty("remoteip").GetString()));
        }

        [Theory]
        [InlineData("ON", true)]
        [InlineData("OFF", false)]
        public void FirewallStatus_ReadsTheCurrentProfileState(string state, bool enabled)
        {
            File.WriteAllText(_statePath, "{\"state\": \"" + state + "\", \"rules\": []}");

            // The stub's state field stands for the current profile's state, so "ON" maps to true.
            Assert.Equal(enabled, _firewallService.IsFirewallEnabled());
        }
    }
}
