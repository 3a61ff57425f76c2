// Stand-in for the AutoSync engine service: the engine controller. Plans live in the product data
// folder: their folders as rows of the shared rules file, the rest in instances\<id>\<id>.plan.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using Galvilix.DataClad;
using Galvilix.DataClad.Utility;
using Galvilix.Utility;

namespace Gartelix.Server
{
    public class EngineController : MarshalByRefObject, IEngineController
    {
        public const string LeftRuleId = "469CBA5B-2410-4582-8E72-CBAC8269483E";

        private Dictionary<Guid, MessageSink> mSinks = new Dictionary<Guid, MessageSink>();
        private volatile bool mPaused;

        public event MessageSinksChangedHandler OnMessageSinkAdded;
        public event MessageSinksChangedHandler OnMessageSinkRemoved;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool Paused
        {
            get { return mPaused; }
        }

        public static string InstanceDir(Guid id)
        {
            return Path.Combine(ConfigManager.Instance.AppDataPath("instances"), id.ToString());
        }

        private static string PlanFile(Guid id)
        {
            return Path.Combine(InstanceDir(id), id + ".plan");
        }

        /// <summary>Loads the saved plans and starts their sinks.</summary>
        public void Start()
        {
            ProcessingRulesManager.PathToRules = ConfigManager.Instance.AppDataPath("BackupRules.xml");
            ProcessingRulesManager.Instance.LoadRules();
            string dir = ConfigManager.Instance.AppDataPath("instances");
            if (Directory.Exists(dir))
            {
                foreach (string sub in Directory.GetDirectories(dir))
                {
                    Guid id;
                    if (Guid.TryParse(Path.GetFileName(sub), out id) && File.Exists(PlanFile(id)))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(PlanFile(id));
                        NewSink(id, doc.DocumentElement.GetAttribute("Name"), long.Parse(doc.DocumentElement.GetAttribute("SpaceDenyLimit"))).Start();
                    }
                }
            }
        }

        private MessageSink NewSink(Guid id, string name, long denyLimit)
        {
            string[] folders = Folders(id);
            MessageSink sink = new MessageSink(this, id, name, folders[0], folders[1], denyLimit);
            lock (mSinks)
            {
                mSinks[id] = sink;
            }
            DBG.INFO("Plan " + name + " (" + id + "): " + folders[0] + " <-> " + folders[1]);
            return sink;
        }

        /// <summary>The left and right folder of a plan from the rules.</summary>
        private static string[] Folders(Guid id)
        {
            string[] folders = new string[2];
            ProcessingRulesHelper.ClearFilteredRuleCache();
            foreach (ProcessingRules.ProcessingRuleRow row in ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules, id.ToString(), true).ProcessingRule)
            {
                folders[row.ID == LeftRuleId ? 0 : 1] = ProcessingRulesHelper.GetLiteralPathForRow(row);
            }
            return folders;
        }

        public void Shutdown()
        {
            foreach (MessageSink sink in Sinks())
            {
                sink.Stop();
            }
        }

        private MessageSink[] Sinks()
        {
            lock (mSinks)
            {
                return new List<MessageSink>(mSinks.Values).ToArray();
            }
        }

        private MessageSink Sink(Guid id)
        {
            lock (mSinks)
            {
                MessageSink sink;
                mSinks.TryGetValue(id, out sink);
                return sink;
            }
        }

        /// <summary>Paused, or Ready; Ready with StatusError while a plan holds errors in its error store.</summary>
        public StatusCode GetStatus()
        {
            if (mPaused)
            {
                return StatusCode.Paused;
            }
            foreach (MessageSink sink in Sinks())
            {
                if (sink.GetFileErrorCount() > 0)
                {
                    return StatusCode.Ready | StatusCode.StatusError;
                }
            }
            return StatusCode.Ready;
        }

        public IMessageSinkController[] EnumMessageSinkControllers()
        {
            return Sinks();
        }

        public IMessageSinkController GetMessageSinkControllerById(Guid id)
        {
            return Sink(id);
        }

        /// <summary>
        /// Adds a plan: the rules' left and right rows become the plan's folders; criteria give
        /// "name" and "SpaceDenyLimit" (bytes) when set.
        /// </summary>
        public Guid AddJob(Hashtable criteria, string rulesXml)
        {
            Guid id = Guid.NewGuid();
            ProcessingRules rules = new ProcessingRules();
            rules.ReadXml(new StringReader(rulesXml));
            lock (mSinks)
            {
                foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
                {
                    ProcessingRulesManager.Instance.Rules.ProcessingRule.AddProcessingRuleRow(row.ID, id.ToString(), row.Path);
                }
                ProcessingRulesManager.Instance.SaveRules();
            }
            string[] folders = Folders(id);
            string name = criteria["name"] as string;
            if (String.IsNullOrEmpty(name))
            {
                name = Path.GetFileName(folders[0].TrimEnd('\\', '/')) + " - " + Path.GetFileName(folders[1].TrimEnd('\\', '/'));
            }
            string limit = criteria["SpaceDenyLimit"] as string ?? ConfigurationManager.AppSettings["SpaceDenyLimit"] ?? "0";

            Directory.CreateDirectory(InstanceDir(id));
            XmlDocument doc = new XmlDocument();
            XmlElement plan = doc.CreateElement("Plan");
            plan.SetAttribute("Name", name);
            plan.SetAttribute("SpaceDenyLimit", long.Parse(limit).ToString());
            doc.AppendChild(plan);
            doc.Save(PlanFile(id));

            // announced before it syncs, so subscribers see its first full sync
            MessageSink sink = NewSink(id, name, long.Parse(limit));
            OnMessageSinkAdded = (MessageSinksChangedHandler)Program.Fire(OnMessageSinkAdded, this, new MessageSinksChangedEventArgs(id));
            sink.Start();
            return id;
        }

        /// <summary>Stops and forgets a plan: its rules and its instance folder (plan, settings, error file).</summary>
        public void RemoveJob(Guid id)
        {
            MessageSink sink = Sink(id);
            if (sink == null)
            {
                return;
            }
            sink.Stop();
            lock (mSinks)
            {
                mSinks.Remove(id);
                foreach (ProcessingRules.ProcessingRuleRow row in new ArrayList(ProcessingRulesManager.Instance.Rules.ProcessingRule.Rows))
                {
                    if (String.Compare(row.ProviderID, id.ToString(), true) == 0)
                    {
                        row.Delete();
                    }
                }
                ProcessingRulesManager.Instance.Rules.AcceptChanges();
                ProcessingRulesManager.Instance.SaveRules();
            }
            Directory.Delete(InstanceDir(id), true);
            DBG.INFO("Plan removed: " + id);
            OnMessageSinkRemoved = (MessageSinksChangedHandler)Program.Fire(OnMessageSinkRemoved, this, new MessageSinksChangedEventArgs(id));
        }

        /// <summary>Reads the plan's folders from the rules file again.</summary>
        public void ConfigMessageSink(Guid id)
        {
            MessageSink sink = Sink(id);
            if (sink != null)
            {
                lock (mSinks)
                {
                    ProcessingRulesManager.Instance.LoadRules();
                }
                string[] folders = Folders(id);
                sink.SetFolders(folders[0], folders[1]);
            }
        }

        public void EnableWatcher(Guid id, bool enable)
        {
            MessageSink sink = Sink(id);
            if (sink != null)
            {
                sink.EnableWatcher(enable);
            }
        }

        public void VerifyJob(Guid id, bool full)
        {
            MessageSink sink = Sink(id);
            if (sink != null)
            {
                sink.RequestFullSync();
            }
        }

        public void Verify()
        {
            foreach (MessageSink sink in Sinks())
            {
                sink.RequestFullSync();
            }
        }

        public void Pause()
        {
            mPaused = true;
            foreach (MessageSink sink in Sinks())
            {
                sink.Wake();
            }
        }

        public void Resume()
        {
            mPaused = false;
            Verify();
        }
    }
}
