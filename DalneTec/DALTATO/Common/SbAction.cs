namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// List of possible config solution actions.
    /// </summary>
    public enum SbAction
    {
        /// <summary>
        /// Values are implicit and start at zero in declaration order, so add new actions only at
        /// the end.
        /// </summary>
        None,
        Back,
        NewSolution,
        NewSolutionFromTemplate,
        NewSolutionFromSolution,
        SaveSolution,
        Exit,
        OpenExistingSolution,
        OpenLastSolution,
        ChangeTheme
    }
}
