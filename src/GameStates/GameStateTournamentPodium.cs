/*
 * Runs the end-of-tournament podium screen: a GameInstance plays a podium mode on a dedicated
 * playground, and a ranked column of player panels is drawn over it. Start builds the instance and
 * ranks teams once, the fade methods step a black overlay in or out around the shared Update and
 * Draw, and Stop tears the instance down. Once the podium game reports it has ended, the state
 * switches back to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NuclearWinter;
using NuclearWinter.GameFlow;
using static NuclearWinter.Resolution;
using stenciL.i18n;
using stenciL.InGame;
using System;
using System.Collections.Generic;
using System.Linq;
using stenciL.InGame.GameModes;

namespace stenciL.GameStates
{
    public class GameStateTournamentPodium : GameState
    {
        #region [  Attributes  ]

        private stenciL mGame;
        private ContentManager mContent;

        private float mfFadeInTime;
        private float mfFadeInProgress;
        private float mfFadeOutTime;
        private float mfFadeOutProgress;

        private Texture2D mMenuItemPlayerTex;
        
        /// <summary>
        /// Teams sorted once in Start by descending score, read each frame by DrawTournamentPodium.
        /// </summary>
        private List<Team> mlOrderedTeams;

        private GameInstance mGameInstance;

        #endregion

        #region [  Constructors  ]

        public GameStateTournamentPodium( stenciL _game )
            : base( _game )
        {
            mGame = _game;
            mContent = new ContentManager(mGame.Services, "Content");
        }

        #endregion

        #region [  Methods  ]
        
        public override void Start( )
        {
            mfFadeInTime = 0f;
            mfFadeInProgress = 0f;
            mfFadeOutTime = 0f;
            mfFadeOutProgress = 0f;

            // Players' skins must be set after the instance creates them and before Start runs.
            mGameInstance = new GameInstance(mGame, "TournamentPodiumPlayground", true);
            mGameInstance.GameMode = new PodiumMode(mGameInstance);
            mGameInstance.DisplayFullHUD = false;

            foreach (Player player in mGameInstance.Players.Values)
            {
                player.SkinIndex = mGame.PlayerSkinIndices[(int)player.PlayerIndex];
                player.Vehicle.UpdatePlayerSkinTexs();
            }

            mMenuItemPlayerTex = mContent.Load<Texture2D>("Sprites/Menu/PlayerSetup/MenuItemPlayer");

            // Null team slots are ranked at -1 so they sort below any real score and are skipped
            // when drawing.
            mlOrderedTeams = mGameInstance.GameMode.Teams.OrderByDescending(team => team == null ? -1 : team.Score).ToList();

            mGameInstance.Start();
            
            mGame.PlayMusic(null);
			
            // Keeps the time spent loading from landing in the first frame's elapsed time.
            mGame.ResetElapsedTime();
		}
        
        public override void Stop()
        {
            // The instance is stopped before the content manager is unloaded.
            mGameInstance.Stop();
            mGameInstance = null;
            mContent.Unload();
        }
        
		public override bool UpdateFadeIn( GameTime _time )
		{
            // Time is added before the check, so the first frame already advances. The factor of 5
            // makes progress reach 1 after 0.2 seconds.
            mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;

            Update(_time);

			if ( mfFadeInProgress < 1f )
			{
                mfFadeInProgress = mfFadeInTime * 5.0f;
				return false;
			}
			return true;
		}
		
		public override void DrawFadeIn( )
		{
            // The overlay alpha falls from 1 to 0 on a squared curve. For example, progress 0.5
            // gives (1 - 0.5)² = 0.25.
            float fFade = (float)Math.Pow(1f - Math.Min(1f, mfFadeInProgress), 2.0);
			Draw( fFade );
		}
		
		public override bool UpdateFadeOut( GameTime _time )
		{
            Update(_time);

            if (mfFadeOutProgress < 1f)
            {
                mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
                mfFadeOutProgress = mfFadeOutTime * 5.0f;
                return false;
            }
            return true;
		}

		public override void DrawFadeOut( )
		{
            // The mirror of the fade-in: the overlay alpha rises as progress squared, reaching
            // full black at progress 1.
            float fFade = (float)Math.Pow(Math.Min(1f, mfFadeOutProgress), 2.0);
			Draw( fFade );                        
		}

		public override void Update( GameTime _time )
        {
            // Pauses the simulation while the window is not focused.
            mGameInstance.IsPaused = !mGame.IsActive;
            mGameInstance.Update(_time);

            // The IsSwitching check stops a second switch request while a transition is still
            // running.
            if (mGame.IsActive && !mGame.GameStateMgr.IsSwitching && mGameInstance.HasEnded)
            {
                mGame.GameStateMgr.SwitchState(mGame.MainMenu);
            }
		}

		public override void Draw( )
		{
			Draw( 0f );
		}

		private void Draw( float _fFadeProgress )
		{
            // The podium panels are passed as a callback, so the instance decides when they are
            // drawn relative to its own rendering.
            mGameInstance.Draw(DrawTournamentPodium);

            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
            Color colFade = Color.Black * _fFadeProgress;
            // The black overlay covers the whole internal resolution plus one pixel. A fade value
            // of 0 leaves it fully transparent.
            mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), colFade);
            mGame.SpriteBatch.End();
		}

        private void DrawTournamentPodium()
        {
            mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);

            // Counts only the panels actually drawn, so a disconnected pad leaves no gap in the
            // column.
            int iactivePlayerIndex = 0;
            foreach (Team team in mlOrderedTeams)
            {
                if (team == null)
                {
                    continue;
                }
                // Looks up the player by the team's index, which ties each team to one player.
                Player player = mGameInstance.Players[team.TeamIndex];
                if (mGame.GamePadMgr.GamePadStates[(int)player.PlayerIndex].IsConnected)
                {
                    // Panels are right-aligned with a 50 px margin and stacked downward one
                    // texture height apart.
                    DrawPlayerPanel(player, new Vector2(InternalMode.Width - 50 - mMenuItemPlayerTex.Width, 50 + mMenuItemPlayerTex.Height * iactivePlayerIndex));
                    iactivePlayerIndex++;
                }
            }

            mGame.SpriteBatch.End();
        }

        private void DrawPlayerPanel(Player player, Vector2 _vTopLeft)
        {
            // The panel frame is tinted with the player's skin colour. The picture, name and win
            // count are placed at fixed offsets from its corner.
            mGame.SpriteBatch.Draw(mMenuItemPlayerTex, _vTopLeft, player.SkinColor);
            
            mGame.SpriteBatch.Draw(player.PlayerPicture, _vTopLeft + new Vector2(20, 35), Color.White);
            mGame.DrawBlurredText(mGame.SmallFont, player.PlayerName, _vTopLeft + new Vector2(100, 35), Color.White);
            
            int winCount = mGameInstance.GameMode.Teams[player.PlayerTeam].Score;
            // A count of exactly 1 uses the singular string; every other count, including 0, is
            // formatted into the plural one.
            string strMatchesWon = winCount == 1 ? Strings.OneMatchWon : string.Format(Strings.MatchesWon, mGameInstance.GameMode.Teams[player.PlayerTeam].Score);
            mGame.DrawBlurredText(mGame.SmallFont, strMatchesWon, _vTopLeft + new Vector2(100, 65), Color.White * 0.5f);
        }

        #endregion
    }
}
