namespace Gartelix.Dashboard.Remote.Domain_Model
{
    /// <summary>
    /// Singleton component that will test external drives looking for unreadable sectors.
    /// </summary>
    public class DriveTester
    {
        /// <summary>
        /// Holds a reference to the singleton
        /// </summary>
        static DriveTester instance;

        /// <summary>
        /// Private default constructor
        /// </summary>
        private DriveTester()
        {
        }

        /// <summary>
        /// Gets the singleton
        /// </summary>
        public static DriveTester Instance
        {
            // Creates the instance on first read and returns that same object on every later read.
            // The constructor is private, so no other copy can be made.
            get
            {
                if (instance == null)
                {
                    instance = new DriveTester();
                }
                return instance;
            }
        }

        /// <summary>
        /// Test the specified drive to see if it contains bad sectors.
        /// </summary>
        /// <param name="driveName"></param>
        public void TestDrive(string driveName)
        {
        }
    }
}
