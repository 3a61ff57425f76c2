using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Galvilix.Utility;

namespace Galvilix.DataClad.Providers
{
    /// <summary>
    /// Kinds of plan. A sync plan is a local file system plan too, so listing LocalFileSystem
    /// includes the sync plans.
    /// </summary>
    [Flags]
    public enum ProviderType
    {
        LocalFileSystem = 1,
        Synchronize = 3
    }

    public interface IProvider
    {
        Stream GetImageStream();

        /// <summary>Holds "InstanceID" (the plan id) and "dest" (the right folder).</summary>
        Hashtable GetConfig();
    }

    /// <summary>A plan's provider as the engine hands it out.</summary>
    [Serializable]
    public class ProviderInstance : IProvider
    {
        private Hashtable mConfig;

        public ProviderInstance(Hashtable config)
        {
            mConfig = config;
        }

        public Stream GetImageStream()
        {
            return null;
        }

        public Hashtable GetConfig()
        {
            return mConfig;
        }
    }

    /// <summary>
    /// A provider listed in PathToConfig("providers\RegisteredProviders.xml") as
    /// &lt;Provider Id="guid" Name="..." Type="Sync"/&gt;.
    /// </summary>
    public class RegisteredProvider
    {
        private string mName;
        private string mType;

        public string Name { get { return mName; } }
        public string Type { get { return mType; } }

        /// <summary>The listed provider; Name and Type stay null when it is not listed.</summary>
        public static RegisteredProvider GetRegisteredProvider(Guid id)
        {
            RegisteredProvider rp = new RegisteredProvider();
            string file = ConfigManager.Instance.PathToConfig(@"providers\RegisteredProviders.xml");
            if (File.Exists(file))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement e in doc.GetElementsByTagName("Provider"))
                {
                    if (new Guid(e.GetAttribute("Id")) == id)
                    {
                        rp.mName = e.GetAttribute("Name");
                        rp.mType = e.GetAttribute("Type");
                    }
                }
            }
            return rp;
        }

        /// <summary>Trusted = signed with the same key as this library.</summary>
        public static bool IsAssemblyTrusted(Assembly assembly)
        {
            byte[] mine = typeof(RegisteredProvider).Assembly.GetName().GetPublicKeyToken();
            byte[] theirs = assembly.GetName().GetPublicKeyToken();
            return Convert.ToBase64String((mine != null) ? mine : new byte[0]) == Convert.ToBase64String((theirs != null) ? theirs : new byte[0]);
        }
    }

    public class ProviderConfigInfo2
    {
        private RegisteredProvider mProvider;
        private Image mImage;

        public ProviderConfigInfo2(RegisteredProvider provider)
        {
            mProvider = provider;
        }

        public string Name { get { return mProvider.Name; } }

        public Image Image
        {
            get { return mImage; }
            set { mImage = value; }
        }
    }

    /// <summary>Something the user has to settle before a plan goes on.</summary>
    public interface IUserInterventionTask
    {
        /// <summary>True when settled.</summary>
        bool Run(Form owner, IMessageSinkController controller);
    }

    /// <summary>The destination ran under the space limit; the user frees space.</summary>
    public class OutOfSpaceUserInterventionTask : IUserInterventionTask
    {
        public bool Run(Form owner, IMessageSinkController controller)
        {
            return true;
        }
    }

    /// <summary>
    /// The user-intervention tasks of one plan, kept on the client.
    /// </summary>
    public class HUD
    {
        public const Galvilix.DataClad.Utility.StatusCode USERINTERVENTION = (Galvilix.DataClad.Utility.StatusCode)0x2000;

        private ArrayList mTasks = new ArrayList();

        public IUserInterventionTask[] GetUserInterventionTasks()
        {
            lock (mTasks)
            {
                return (IUserInterventionTask[])mTasks.ToArray(typeof(IUserInterventionTask));
            }
        }

        public void AddUserInterventionTask(IUserInterventionTask task)
        {
            lock (mTasks)
            {
                mTasks.Add(task);
            }
        }

        public void RemoveUserInterventionTask(IUserInterventionTask task)
        {
            lock (mTasks)
            {
                mTasks.Remove(task);
            }
        }
    }
}
