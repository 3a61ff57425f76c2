using System.Windows.Forms;
using Galvilix.Utility;
using XMLSettings;

namespace Gartelix.Client
{
    /// <summary>
    /// The client program's process context: the engine facade, the user's settings and the
    /// message loop of the main window that the program creates.
    /// </summary>
    public abstract class ClientShell
    {
        private GartelixClientConfigFacade mFacade;
        private Settings mUserSettings;

        // Runs during static initialisation, before logging and culture are set up: touches neither.
        protected ClientShell()
        {
        }

        public GartelixClientConfigFacade Facade
        {
            get { return mFacade; }
        }

        /// <summary>Per-user settings (UserSettings.xml in the product data folder).</summary>
        public Settings UserSettings
        {
            get { return mUserSettings; }
        }

        public void Run(string[] args)
        {
            Setup();
            using (Form main = CreateMainWindow(args))
            {
                if (main.WindowState == FormWindowState.Minimized && !main.ShowInTaskbar)
                {
                    // Windows keeps such a window off screen; so does this, and hides it once it
                    // has loaded (a Hide in Load does not last)
                    main.StartPosition = FormStartPosition.Manual;
                    main.Location = new System.Drawing.Point(-32000, -32000);
                    main.Load += delegate { main.BeginInvoke(new MethodInvoker(main.Hide)); };
                }
                Application.Run(main);
            }
            DBG.INFO("ClientShell::Run() - message loop ended");
        }

        protected void Setup()
        {
            mFacade = new GartelixClientConfigFacade();
            mUserSettings = new Settings(ConfigManager.Instance.AppDataPath(""), "UserSettings.xml");
        }

        protected abstract Form CreateMainWindow(string[] args);
    }
}
