/*
 * Tests two strategy storage paths: rule pairs saved to and loaded from a registry path inside a
 * TestRegistryKey that the using block disposes, and shelves-change log entries appended to and
 * read back from a folder. The rule test saves two rules and then saves a filtered reload, so it
 * checks that a save replaces what is stored rather than merging with it. The log test points the
 * static folder setting at a fresh temp directory and restores it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Core.Strategy;
using SettingTests;
using Xunit;

namespace StrategyTests
{
    public class StrategyStorageTests
    {
        // The rules the strategy window saves are read back as saved; saving again replaces them.
        [Fact]
        public void RulePair_SaveLoad_RoundTrip()
        {
            using (var reg = new TestRegistryKey())
            {
                string path = reg.Path + @"\Strategy\ActionRules";
                RulePair.Save(path, new[]
                {
                    new RulePair { Name = "R1", OnShelvesRule = "NetProfit>0", OffShelvesRule = "NetProfit<-1000;MarketPosition!=0" },
                    new RulePair { Name = "R2", OnShelvesRule = "", OffShelvesRule = "MaxDD<=-5" },
                });
                // Only R1 from the reloaded list is saved here, so the single-result assert below
                // fails if Save adds to what is stored instead of replacing it.
                RulePair.Save(path, RulePair.Load(path).Where(r => r.Name == "R1"));

                RulePair rule = Assert.Single(RulePair.Load(path));
                Assert.Equal("NetProfit>0", rule.OnShelvesRule);
                // The semicolon-separated rule must come back as one unchanged string.
                Assert.Equal("NetProfit<-1000;MarketPosition!=0", rule.OffShelvesRule);
            }
        }

        // Each shelves change is kept in the day's file and read back for the app's strategy log.
        [Fact]
        public void ShelvesLog_AppendLoad_RoundTrip()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ShelvesLogTest_" + Guid.NewGuid().ToString("N"));
            // FolderPath is static and shared, so its old value is kept here and restored in
            // finally even when an assert fails.
            string kept = ShelvesLogStorageFile.FolderPath;
            ShelvesLogStorageFile.FolderPath = folder;
            try
            {
                // The time has no sub-second part and is compared for exact equality after
                // loading.
                DateTime time = DateTime.Today.AddHours(9).AddSeconds(5);
                ShelvesLogStorageFile.Append(ShelvesLogItem.BuildShelvesLog(time, "TXF_S1", "上架→下架(規則[R1])"));
                ShelvesLogStorageFile.Append(ShelvesLogItem.BuildShelvesLog(time.AddMinutes(1), "TXF_S2", "未判斷→上架(無規則)"));

                var logs = ShelvesLogStorageFile.LoadShelvesLogToList();

                // Order is asserted too: entries come back in the order they were appended.
                Assert.Equal(new[] { "TXF_S1", "TXF_S2" }, logs.Select(l => l.StrategySymbol));
                Assert.Equal(time, logs[0].LogTime);
                Assert.Equal("上架→下架(規則[R1])", logs[0].Msg);
            }
            finally
            {
                ShelvesLogStorageFile.FolderPath = kept;
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
