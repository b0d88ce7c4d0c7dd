namespace VALRINIA.BlockTower
{
    /// <summary>
    /// The side of the tower a prop spawns on; Random picks one for each spawn.
    /// </summary>
    public enum PropSpawnSide
    {
        Random,
        Right,
        Left
    }
}
