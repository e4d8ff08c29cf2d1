namespace StateManager
{
    /// <summary>
    /// This class contains all information about a player in the game.
    /// </summary>
    public class PlayerData
    {
        /// <summary>
        /// One shared instance; StartState resets it before each new game.
        /// </summary>
        public static PlayerData Singleton = new PlayerData();

        public float Score = 0;
        public float Credits = 0;
        public float Crystals = 0;

        public void Reset()
        {
            Score = 0;
            Credits = 0;
            Crystals = 0;
        }
    }
}
