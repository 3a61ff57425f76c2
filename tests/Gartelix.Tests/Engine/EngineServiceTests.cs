using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Galvilix.BMU;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.Utility;
using Xunit;

namespace Gartelix.Tests.Engine
{
    public class EngineServiceTests
    {
        private const string Left = "469CBA5B-2410-4582-8E72-CBAC8269483E", Right = "8149A463-37C3-40A0-9A97-4C0803913CAC";

        private static ProcessingRules Pair(string left, string right)
        {
            ProcessingRules rules = new ProcessingRules();
            rules.ProcessingRule.AddProcessingRuleRow(Left, null, left);
            rules.ProcessingRule.AddProcessingRuleRow(Right, null, right);
            return rules;
        }

        [Fact]
        public void PlanAddedOverRemotingSyncsFoldersAndReportsToASubscriber()
        {
            string tmp = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid());
            string l = Path.Combine(tmp, "L"), r = Path.Combine(tmp, "R"), full = Path.Combine(tmp, "F");
            Directory.CreateDirectory(Path.Combine(l, "sub"));
            Directory.CreateDirectory(r);
            Directory.CreateDirectory(full);
            File.WriteAllText(Path.Combine(l, "sub", "a.txt"), "left");
            File.WriteAllText(Path.Combine(r, "b.txt"), "right");
            File.WriteAllText(Path.Combine(full, "c.txt"), "no room");
            // the service keeps its data under the temp folder
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(tmp, "data"));
            BMUService service = new BMUService("AutoSyncService");
            try
            {
                Assert.True(service.DoOnStart());
                ProxyEngineController engine = new ProxyEngineController();
                List<string> seen = new List<string>();
                ManualResetEvent finished = new ManualResetEvent(false), lowSpace = new ManualResetEvent(false);
                engine.OnMessageSinkAdded += delegate (object s, MessageSinksChangedEventArgs a)
                {
                    IMessageSinkController c = engine.GetMessageSinkControllerById(a.MessageSinkId);
                    c.OnProcessingBegin += delegate (object x, ProcessingEventArgs e) { lock (seen) seen.Add("begin " + Path.GetFileName(e.File)); };
                    c.OnProcessingFinish += delegate (object x, ProcessingEventArgs e)
                    {
                        lock (seen) seen.Add(e.Result + " " + Path.GetFileName(e.File));
                        FileCopySyncInfo info = e.GetAttachObject() as FileCopySyncInfo;
                        if (info != null && info.GetAttachObject() is SyncPairStats)
                        {
                            finished.Set();
                        }
                        if (e.Result == ResultCode.SYNC_INCOMPLETE_LOW_SPACE)
                        {
                            lowSpace.Set();
                        }
                    };
                };

                Guid id = engine.AddJob(new Hashtable(), Pair(l, r));
                Assert.True(finished.WaitOne(30000));
                Assert.Equal("left", File.ReadAllText(Path.Combine(r, "sub", "a.txt")));
                Assert.Equal("right", File.ReadAllText(Path.Combine(l, "b.txt")));
                lock (seen)
                {
                    Assert.Contains("begin a.txt", seen);
                    Assert.Contains("ResultOk a.txt", seen);
                    Assert.Contains("ResultOk b.txt", seen);
                }
                JobInfo job = Assert.Single(engine.EnumJobs(ProviderType.LocalFileSystem));
                Assert.Equal(id, job.Id);

                // a destination under the plan's space limit: low-space result, the plan waits for the user
                Hashtable criteria = new Hashtable();
                criteria["SpaceDenyLimit"] = long.MaxValue.ToString();
                Guid small = engine.AddJob(criteria, Pair(full, Path.Combine(tmp, "G")));
                Directory.CreateDirectory(Path.Combine(tmp, "G"));
                engine.VerifyJob(small, false);
                Assert.True(lowSpace.WaitOne(30000));
                ProxyMessageSinkController sink = (ProxyMessageSinkController)engine.GetMessageSinkControllerById(small);
                Assert.IsType<OutOfSpaceUserInterventionTask>(Assert.Single(sink.HUD.GetUserInterventionTasks()));
                Assert.Equal(HUD.USERINTERVENTION, sink.GetStatus() & HUD.USERINTERVENTION);
                Assert.Equal(1, sink.GetFileErrorCount());

                engine.RemoveJob(id);
                engine.RemoveJob(small);
                Assert.Empty(engine.EnumMessageSinkControllers());
                Assert.True(service.DoOnStop());
                Assert.Equal(StatusCode.StatusNotRunning, engine.GetStatus());
            }
            finally
            {
                service.DoOnStop();
                service.Dispose();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Directory.Delete(tmp, true);
            }
        }
    }
}
