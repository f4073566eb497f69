/*
 * Enumerations for why a game object exploded and which spawn points, by team or standing,
 * qualify.
 */
using Microsoft.Xna.Framework;

namespace stenciL.InGame.GameObjects
{
    public enum ExplodeReason {
        Damaged,    
        FallOut, 
        Crunched, 
        Suicide, 
        Late
    }

    public enum SpawnPointType
    {
        Any,
        Team1,
        Team2,
        WinningTeam,
        LosingTeam
    }
}
