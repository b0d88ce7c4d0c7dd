namespace VALRINIA.BlockTower
{
    /// <summary>
    /// How the crane moves the hanging block. Simple is the default and moves nothing.
    /// </summary>
    public enum CraneMode
    {
        Simple,
        Swing,
        Slide
    }
}
