/*
 * Five game modes: single, training, competition, EVRENO and soccer match.
 */
namespace Drone
{
    public enum GameMode
    {
        Single,
        Training,
        Competition,
        EVRENO,
        SoccerMatch
    }
}
