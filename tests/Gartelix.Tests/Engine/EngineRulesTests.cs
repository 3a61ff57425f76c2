using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.Utility;
using Xunit;

namespace Gartelix.Tests.Engine
{
    public class EngineRulesTests
    {
        [Fact]
        public void StatusVocabulariesNameTheSameDistinctStates()
        {
            Assert.Equal(StatusCode.StatusGlobalCode, StatusCode.STATUS_MASK);
            Assert.Equal(StatusCode.StatusGlobalCode, StatusCode.Stable_Mask);
            Assert.Equal(StatusCode.StatusIdle, StatusCode.Ready);
            Assert.Equal(StatusCode.StatusIdle, StatusCode.STATUS_WAITING);
            Assert.Equal(StatusCode.StatusPaused, StatusCode.Paused);
            Assert.Equal(StatusCode.StatusPaused, StatusCode.STATUS_PAUSED);
            Assert.Equal(StatusCode.StatusPending, StatusCode.STATUS_PENDING);
            Assert.Equal(StatusCode.StatusProgress, StatusCode.STATUS_SYNCHRONIZING);
            StatusCode[] states = { StatusCode.StatusNotRunning, StatusCode.StatusIdle, StatusCode.StatusPaused, StatusCode.StatusPending,
                StatusCode.StatusVerifying, StatusCode.StatusProgress, StatusCode.StatusShutdown, StatusCode.SystemSuspended, StatusCode.SystemStarting };
            StatusCode seen = 0;
            foreach (StatusCode s in states)
            {
                // one bit each, inside the state mask, none shared
                Assert.Equal(s, s & StatusCode.StatusGlobalCode);
                Assert.Equal(0, (int)s & ((int)s - 1));
                Assert.Equal((StatusCode)0, seen & s);
                seen |= s;
            }
            Assert.Equal((StatusCode)0, StatusCode.StatusGlobalCode & (StatusCode.StatusWorking | StatusCode.STATUS_WARNING_MASK | StatusCode.StatusError));
            Assert.Equal(HUD.USERINTERVENTION, HUD.USERINTERVENTION & StatusCode.STATUS_WARNING_MASK);
            Assert.Equal((StatusCode)0, StatusCode.StatusError & StatusCode.STATUS_WARNING_MASK);
            Assert.Equal(FileCopySyncInfo.FCS_SyncTypes.SYNC_FULL, FileCopySyncInfo.FCS_SyncTypes.FST_SyncJobFinhished);
        }

        [Fact]
        public void ResultCodesAreDistinct()
        {
            // as the per-file stats table files them: one list per declared member
            FieldInfo[] fields = typeof(ResultCode).GetFields();
            Dictionary<ResultCode, int> stats = new Dictionary<ResultCode, int>();
            for (int i = 1; i < fields.Length; i++)
            {
                stats.Add((ResultCode)fields[i].GetValue(null), i);
            }
            Assert.True(stats.ContainsKey(ResultCode.SYNC_INCOMPLETE_LOW_SPACE));
        }

        [Fact]
        public void RulesAreFilteredByPlanUntilTheCacheIsCleared()
        {
            ProcessingRules rules = new ProcessingRules();
            rules.ProcessingRule.AddProcessingRuleRow("left", "AB-1", @"%HOME%\a");
            rules.ProcessingRule.AddProcessingRuleRow("left", "cd-2", "/b");
            rules.ProcessingRule.AddProcessingRuleRow("right", "ab-1", "/c");
            ProcessingRulesHelper.ClearFilteredRuleCache();
            ProcessingRules one = ProcessingRulesHelper.FilterByProviderID(rules, "ab-1", true);
            Assert.Equal(2, one.ProcessingRule.Rows.Count);
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + @"\a", ProcessingRulesHelper.GetLiteralPathForRow(one.ProcessingRule.Rows[0] as ProcessingRules.ProcessingRuleRow));
            Assert.Same(one, ProcessingRulesHelper.FilterByProviderID(new ProcessingRules(), "ab-1", true));
            ProcessingRulesHelper.ClearFilteredRuleCache();
            Assert.Empty(ProcessingRulesHelper.FilterByProviderID(new ProcessingRules(), "ab-1", true).ProcessingRule.Rows);
            Assert.Empty(ProcessingRulesHelper.FilterByProviderID(rules, "AB-1x", false).ProcessingRule.Rows);
        }

        [Fact]
        public void ErrorFileIsReadAndRemovedByPath()
        {
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x-errors.db3");
            SQLiteFileError errors = new SQLiteFileError(db);
            Assert.Empty(errors.GetAll());
            Assert.False(File.Exists(db));
            errors.Add((int)ErrorDefinitions.FileErrorResultCode.LowDiskSpace, "/l/a.txt");
            errors.Add((int)ErrorDefinitions.FileErrorResultCode.CopyFailed, "/l/b.txt");
            errors.Add((int)ErrorDefinitions.FileErrorResultCode.AccessDenied, "/l/b.txt");
            Assert.Equal(2, errors.GetAll().Count);
            errors.Remove("/l/a.txt");
            AutoBackupErrorItem left = (AutoBackupErrorItem)new SQLiteFileError(db).GetAll()[0];
            Assert.Equal("/l/b.txt", left.FileName);
            Assert.Equal(2, left.ErrorID);
            Assert.IsType<int>(ErrorDefinitions.Instance.Select(left.ErrorID.ToString())[1]);
            Assert.Null(ErrorDefinitions.Instance.Select("99"));
            Directory.Delete(Path.GetDirectoryName(db), true);
        }
    }
}
