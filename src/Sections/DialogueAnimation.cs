namespace _Project.Code.Gameplay.Sections
{
    /// <summary>
    /// How a portrait enters: every kind fades in; SlideIn also slides, Pop also scales up.
    /// </summary>
    public enum DialogueAnimation
    {
        Fade,
        SlideIn,
        Pop
    }
}
