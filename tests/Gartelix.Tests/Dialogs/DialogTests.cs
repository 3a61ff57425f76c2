/*
 * Drives the configuration wizard through its real form. A handler given to Suite.OnForms clicks
 * through the pages while RunSyncConfigWizardWithPath waits for the dialog. The handler ignores
 * other forms, presses Next on the first page, and returns false until it has acted on the second
 * page.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Galvilix.BMU.Configuration;
using Galvilix.DataClad;
using Xunit;

namespace Gartelix.Tests.Dialogs
{
    public class DialogTests
    {
        /// <summary>
        /// Searches child controls recursively. Indexing the first match throws if no control has
        /// that name.
        /// </summary>
        private static Control Find(Form f, string name) { return f.Controls.Find(name, true)[0]; }
        private static void Click(Form f, string name) { ((Button)Find(f, name)).PerformClick(); }

        /// <summary>Drives the wizard: Next on the first page, then act on the second.</summary>
        private static void OnWizard(Func<Form, bool> secondPage)
        {
            Suite.OnForms(f =>
            {
                if (f.GetType().Name != "ConfigWizardForm") return false;
                // A hidden right page means the wizard is still on its first page.
                if (!Find(f, "mRightPage").Visible) { Click(f, "mNextButton"); return false; }
                return secondPage(f);
            });
        }

        [Fact]
        public void WizardRefusesNestedFoldersAndCancelAddsNothing()
        {
            string tmp = Path.GetTempPath().TrimEnd('/');
            string error = null;
            OnWizard(f =>
            {
                // This names the wizard's own start folder, which the wizard is expected to reject
                // as nested, showing a message in mErrorLabel.
                Find(f, "mRightTextBox").Text = Path.Combine(tmp, ".");
                Click(f, "mNextButton");
                // The message is read inside the handler because the form is gone once Cancel
                // closes it.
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
    }
}
