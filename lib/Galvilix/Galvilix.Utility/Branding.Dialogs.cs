namespace Galvilix.Utility
{
    public partial class Branding
    {
        /// <summary>Where error reports and feedback are posted ("URL.Feedback"), or null.</summary>
        internal string FeedbackUrl
        {
            get { return Value("URL.Feedback"); }
        }
    }
}
