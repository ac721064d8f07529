namespace PaintBoll2
{
    /*
     * Holds the player's play statistics, such as hits and points.
     */
    public class GameStatistics
    {
        /// <summary>
        /// Plain counters with no logic; every new instance starts them all at zero.
        /// </summary>
        public int _missilesUsed;
        public int _hitsOnTarget;
        public int _hitsTaken;
        public int _pointsEarned;
        public int _totalPoints;
        public int _facilityHits;
        public int _groundDefenceHits;
        public int _droneHits;
        
        public int _medalsEarnedInChapter;
    }
}
