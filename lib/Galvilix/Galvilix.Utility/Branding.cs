namespace Galvilix.Utility
{
    public partial class Branding
    {
        public static string GetProductDataPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + System.Configuration.ConfigurationManager.AppSettings["SubDir"];
        }
    }
}
