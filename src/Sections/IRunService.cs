namespace _Project.Code.Gameplay.Sections
{
    /// <summary>
    /// Runs a RunConfig section by section.
    /// </summary>
    public interface IRunService
    {
        bool IsInitialized { get; }
        GameSection CurrentSection { get; }

        void StartRun(RunConfig run);
        void AdvanceSection();
    }
}
