namespace BravatoHelper.Core.Model
{
    /// <summary>
    /// A call of a plug-in's public method through the core.
    /// </summary>
    public class ServiceArg
    {
        public string FunctionName { get; set; }

        public string[] Parameters { get; set; }
    }
}
