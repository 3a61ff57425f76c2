using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galvilix.BMU;
using Galvilix.BMU.Configuration;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.UI;
using Galvilix.Utility;
using Gartelix.WebServices;
using Xunit;

namespace Gartelix.Tests.Dialogs
{
    public class DialogTests
    {
        private const string Left = "469CBA5B-2410-4582-8E72-CBAC8269483E", Right = "8149A463-37C3-40A0-9A97-4C0803913CAC";

        private static Control Find(Form f, string name) { return f.Controls.Find(name, true)[0]; }
        private static void Click(Form f, string name) { ((Button)Find(f, name)).PerformClick(); }

        /// <summary>Drives the wizard: Next on the first page, then act on the second.</summary>
        private static void OnWizard(Func<Form, bool> secondPage)
        {
            Suite.OnForms(f =>
            {
                if (f.GetType().Name != "ConfigWizardForm") return false;
                if (!Find(f, "mRightPage").Visible) { Click(f, "mNextButton"); return false; }
                return secondPage(f);
            });
        }

        [Fact]
        public void WizardPlanGoesToTheEngineAndSyncs()
        {
            string tmp = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid()), l = Path.Combine(tmp, "L"), r = Path.Combine(tmp, "R");
            Directory.CreateDirectory(l);
            Directory.CreateDirectory(r);
            File.WriteAllText(Path.Combine(l, "a.txt"), "left");
            Hashtable criteria = new Hashtable();
            criteria["task"] = RuleTask.TaskSyncTo;
            criteria["destinationType"] = DestinationType.GartelixNetwork;
            ProcessingRules rules = new ProcessingRules();
            string created = null;
            OnWizard(f => { Find(f, "mRightTextBox").Text = r; Find(f, "mNameTextBox").Text = "Docs"; Click(f, "mNextButton"); return true; });

            Assert.True(ConfigWizard.RunSyncConfigWizardWithPath(rules, criteria, l, false, (s, e) => created = e.ProviderID));
            ProcessingRules.ProcessingRuleRow[] rows = rules.ProcessingRule.Cast<ProcessingRules.ProcessingRuleRow>().ToArray();
            Assert.Equal(new[] { Left + " " + l, Right + " " + r }, rows.Select(x => x.ID + " " + x.Path));
            Assert.All(rows, x => Assert.Equal(created, x.ProviderID));
            Assert.Equal("Docs", criteria["name"]);

            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(tmp, "data"));
            BMUService service = new BMUService("AutoSyncService");
            try
            {
                Assert.True(service.DoOnStart());
                ProxyEngineController engine = new ProxyEngineController();
                engine.AddJob(criteria, rules);
                Assert.Contains("left", Suite.WaitFor(Path.Combine(r, "a.txt"), "left", 30000));
                Assert.Equal("Docs", Assert.Single(engine.EnumJobs(ProviderType.LocalFileSystem)).Name);
            }
            finally
            {
                service.DoOnStop();
                service.Dispose();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void WizardRefusesNestedFoldersAndCancelAddsNothing()
        {
            string tmp = Path.GetTempPath().TrimEnd('/');
            string error = null;
            OnWizard(f =>
            {
                Find(f, "mRightTextBox").Text = Path.Combine(tmp, ".");
                Click(f, "mNextButton");
                error = Find(f, "mErrorLabel").Text;
                Click(f, "mCancelButton");
                return true;
            });
            ProcessingRules rules = new ProcessingRules();
            Hashtable criteria = new Hashtable();
            Assert.False(ConfigWizard.RunSyncConfigWizardWithPath(rules, criteria, tmp, false, null));
            Assert.NotEmpty(error);
            Assert.Empty(rules.ProcessingRule.Rows);
            Assert.Empty(criteria);
        }

        [Fact]
        public void PanelListSelectsAndRemovesPanels()
        {
            PanelListBox list = new PanelListBox();
            Control[] p = { new UserControl(), new UserControl(), new UserControl() };
            int changes = 0;
            list.SelectionChanged += delegate { changes++; };
            Assert.Null(list.GetSelectedPanel());
            foreach (Control c in p) list.AddPanel(c);
            list.SelectPanel(p[1]);
            list.SelectPanel(p[1]);
            Assert.Same(p[1], list.GetSelectedPanel());
            Assert.Equal(1, changes);

            list.RemovePanel(p[0]);
            Assert.True(p[0].IsDisposed);
            Assert.Same(p[1], list.GetSelectedPanel());
            Assert.Equal(1, changes);

            list.RemovePanel(p[1]);
            Assert.Same(p[2], list.GetSelectedPanel());
            list.RemovePanel(p[2]);
            Assert.Null(list.GetSelectedPanel());
            Assert.Equal(3, changes);
        }

        [Fact]
        public void FeedbackIsPostedAndAFailedSendThrows()
        {
            string root = Suite.NewHome();
            int port = Suite.FreePort();
            Dictionary<string, string> branding = Suite.Field<Dictionary<string, string>>(Branding.Instance, "mValues");
            string url = branding["URL.Feedback"];
            branding["URL.Feedback"] = "http://127.0.0.1:" + port + "/feedback";
            try
            {
                using (FeedbackForm form = new FeedbackForm())
                {
                    form.AddInfo("Processing Rules", "<ProcessingRules/>");
                    Find(form, "mCommentTextBox").Text = "sync stops";
                    using (LoopbackWebServer server = new LoopbackWebServer(root, port))
                    {
                        form.Report.Submit();
                        string log = File.ReadAllText(server.RequestLog);
                        Assert.StartsWith("POST /feedback ", log);
                        Assert.Contains("sync stops", log);
                        Assert.Contains("===== Processing Rules =====" + Environment.NewLine + "<ProcessingRules/>", log);
                    }
                    Assert.ThrowsAny<Exception>(() => form.Report.Submit());
                }
            }
            finally
            {
                branding["URL.Feedback"] = url;
            }
        }

        [Fact]
        public void PurchaseWithoutAPageFallsToTheUnpaidShopAndNoKeyPasses()
        {
            PurchaseManager purchase = new PurchaseManager(Suite.NewHome(), "BackMeUp.xml", "ProductInfo", "URL", "ProductType", "OEM", "Region");
            Assert.False(purchase.DoRedirectPurchase());
            Assert.Equal("", eSellerateWebHelper.Purchase("", "", "", "", "", "", "", "", "", ""));
            Assert.Equal("", new WDRegisterExternalDevice(Branding.NameType.Application, false, "WD").GetProductKey());
            Assert.False(eSellerateWebHelper.ValidateSerialNumber("ABCD-1234", "", "", "key"));
        }
    }
}
