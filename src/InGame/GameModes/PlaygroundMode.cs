/*
 * Defines a game mode that never completes on its own. The constructor creates one team for each
 * distinct team index among the non-null players. Each frame only spawn-point handling runs, and
 * no HUD is drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VectorUI;

namespace stenciL.InGame.GameModes
{
    public class PlaygroundMode : GameMode
    {

        public PlaygroundMode(GameInstance _gameInstance) :
          base(_gameInstance, null, null)
        {
            //create the teams

            Teams = new Team[stenciL.MaxTeams];
            foreach (Player player in mGameInstance.Players.Values)
            {
                if (player != null)
                {
                    // Players with the same team index share one Team. The index must be below
                    // stenciL.MaxTeams or the array access throws.
                    if (Teams[player.PlayerTeam] == null)
                        Teams[player.PlayerTeam] = new Team(player.PlayerTeam, 0);
                }
            }
        }

        public override void Update(float _fElapsedTime)
        {
            HandleSpawnPoints(_fElapsedTime);

        }

        public override void DrawHUD()
        {
        }

        public override bool IsCompleted()
        {
            return false;
        }


    }
}
