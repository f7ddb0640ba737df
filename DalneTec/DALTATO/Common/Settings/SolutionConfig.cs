namespace DalneTec.DALTATO.Common.Settings
{
    /// <summary>
    /// The name of the running solution, which names its folder under the solution root path.
    /// </summary>
    public static class SolutionConfig
    {
        public static string SolutionName { get; set; }
    }
}
