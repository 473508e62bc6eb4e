namespace BelviLix.Plugins
{
    /// <summary>An error of a plug-in job that the application reports to the user as it is.</summary>
    public class ApplicationException : System.Exception
    {
        public ApplicationException(string message) : base(message)
        {
        }

        public ApplicationException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
