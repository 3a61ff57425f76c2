/*
 * Runs the sync plan dialog and, only on OK, writes its result into the caller's rules and
 * criteria before raising the provider-created callback. Both public entry points go through Run.
 * The first opens the dialog with an empty first folder, owned by the given window. The second
 * pre-fills the first folder with the given path and has no owner. Nothing is written when the
 * dialog is cancelled.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Galvilix.DataClad;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
    public enum RuleTask { TaskBackup, TaskSyncTo }

    public enum DestinationType { GartelixNetwork }

    public delegate void ConfigWizardProviderCreatedEventHandler(object sender, ProviderCreatedEventArgs e);

    public class ProviderCreatedEventArgs : EventArgs
    {
    }

    /// <summary>The providers the main window found, by name.</summary>
    public class WizardConfigInfo
    {
        /// <summary>
        /// A non-generic table, so keys and values are untyped and readers cast what they take out.
        /// </summary>
        private Hashtable mProvidersHash = new Hashtable();

        public IDictionary ProvidersHash
        {
            get { return mProvidersHash; }
        }
    }

    /// <summary>
    /// The new sync plan wizard. On Finish the plan's left and right folder become two
    /// processing-rule rows (IDs LeftRuleId/RightRuleId, one new provider id) and a plan name,
    /// when given, goes into criteria["name"]; the caller passes both to the engine's AddJob.
    /// </summary>
    public static class ConfigWizard
    {
        /// <summary>
        /// The same two IDs are used for every plan, so a plan's two rows are tied together by the
        /// provider id they share, not by these IDs.
        /// </summary>
        internal const string LeftRuleId = "469CBA5B-2410-4582-8E72-CBAC8269483E";
        internal const string RightRuleId = "8149A463-37C3-40A0-9A97-4C0803913CAC";

        public static bool RunConfigWizard(ProcessingRules rules, Hashtable criteria, bool firstTime, bool showUserApps,
            ConfigWizardProviderCreatedEventHandler providerCreated, IWin32Window owner)
        {
            return Run(rules, criteria, null, firstTime, providerCreated, owner);
        }

        public static bool RunSyncConfigWizardWithPath(ProcessingRules rules, Hashtable criteria, string path, bool showUserApps,
            ConfigWizardProviderCreatedEventHandler providerCreated)
        {
            return Run(rules, criteria, path, false, providerCreated, null);
        }

        private static bool Run(ProcessingRules rules, Hashtable criteria, string path, bool firstTime,
            ConfigWizardProviderCreatedEventHandler providerCreated, IWin32Window owner)
        {
            // The using block disposes the dialog on every path, including the early return on
            // cancel.
            using (ConfigWizardForm wizard = new ConfigWizardForm(firstTime, path))
            {
                // Anything but OK (the Cancel button, Esc or the close box) returns false and
                // leaves rules and criteria untouched.
                if (wizard.ShowDialog(owner) != DialogResult.OK)
                {
                    DBG.INFO("ConfigWizard::Run() - cancelled");
                    return false;
                }
                // Each run makes a fresh provider id shared by both rows, so two runs on the same
                // folders still give two separate pairs.
                string providerId = Guid.NewGuid().ToString();
                rules.ProcessingRule.AddProcessingRuleRow(LeftRuleId, providerId, wizard.LeftPath);
                rules.ProcessingRule.AddProcessingRuleRow(RightRuleId, providerId, wizard.RightPath);
                // An empty name leaves any existing criteria["name"] as it was rather than
                // clearing it.
                if (wizard.PlanName.Length > 0)
                {
                    criteria["name"] = wizard.PlanName;
                }
                DBG.INFO("ConfigWizard::Run() - " + wizard.LeftPath + " <-> " + wizard.RightPath);
                if (providerCreated != null)
                {
                    // Raised only after the rows and the name are in place, so a handler sees the
                    // finished plan; sender is null and the args carry no data.
                    providerCreated(null, new ProviderCreatedEventArgs());
                }
                return true;
            }
        }
    }
}
