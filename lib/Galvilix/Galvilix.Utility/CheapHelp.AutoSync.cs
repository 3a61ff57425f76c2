namespace Galvilix.Utility
{
    public static partial class CheapHelp
    {
        /// <summary>Opens the help file at its start.</summary>
        public static void ShowHelp(string helpFilePath)
        {
            ShowHelp(helpFilePath, null);
        }
    }
}
