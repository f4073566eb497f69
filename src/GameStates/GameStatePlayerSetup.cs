/*
 * Runs the player setup screen, where players join with A, pick a team, cycle skins and mark
 * themselves ready before the player in charge starts the arena with Start. Start builds a
 * background GameInstance in PlaygroundMode with every player disabled, loads textures and picks
 * the team count from the level pack title. Update reads the gamepads each frame, changes
 * PlayerTeams and the players' IsDisabled flags, and then advances the game instance. Draw passes
 * DrawPlayerSetup to the game instance to draw the panels, then adds the cancel-tournament popup
 * and the black fade on top. Stop clears mGameInstance, so Start must run again before the next
 * Update or Draw.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VectorUI;
using NuclearWinter;
using NuclearWinter.Animation;
using NuclearWinter.GameFlow;
using stenciL.i18n;
using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.InGame.GameObjects;
namespace stenciL.GameStates
{
    public class GameStatePlayerSetup : GameState
    {
        private stenciL mGame;
        private ContentManager mContent;
		
		/// <summary>
		/// Maps a joined player's index to its zero-based team, in 0 to miMaxTeam-1; a missing key
		/// means the player has not joined. Start recreates it empty.
		/// </summary>
		public Dictionary<int, int> PlayerTeams;
		
		/// <summary>
		/// The fade timers hold elapsed seconds; progress is time times 5, so a fade finishes after
		/// about 0.2 s.
		/// </summary>
		private float mfFadeInTime;
		private float mfFadeInProgress;
		private float mfFadeOutTime;
		private float mfFadeOutProgress;

		Texture2D mPlayerSetupPanelTex;
		Texture2D mPlayerSetupNamePanelTex;
		Texture2D mMenuItemPlayerNoneTex;
		Texture2D mMenuItemPlayerTex;
		
		/// <summary>
		/// Recomputed on every Update; it gates the Start press and the start hint drawn in
		/// DrawPlayerSetup.
		/// </summary>
		bool mbCanStartArena;
		
		int miMinTeam;
		/// <summary>
		/// Number of team panels and teams that can be chosen, either 2 or 4.
		/// </summary>
		int miMaxTeam;
		Texture2D[] maTeamSymbolTexs;
		/// <summary>
		/// Left x position of each team's panel, indexed by team.
		/// </summary>
		int[] maiTeamOffsets;
		
		Texture2D mMenuControlPanelTex;
		
		Texture2D mRightArrowTex;
		/// <summary>
		/// Ping-pong scale for the team arrows, running between 0.8 and 1.0.
		/// </summary>
		AnimatedValue mCursorAnim;
		
		/// <summary>
		/// Background playground; a player counts as ready when its IsDisabled flag is false.
		/// </summary>
		GameInstance mGameInstance;
		
		/// <summary>
		/// Holds the abort-tournament popup; while its stack is non-empty the playground is paused
		/// and pad input goes to the menu.
		/// </summary>
		Menu mMenu;
		Texture2D mMenuFrameTex;
		
		public GameStatePlayerSetup(stenciL _game) : base(_game)
        {
            mGame = _game;
			
			// Uses its own ContentManager so Stop can unload every texture this state loaded in
			// one call.
			mContent = new ContentManager(mGame.Services, "Content");
		}
		
        public override void Start()
        {
			mfFadeInTime = 0;
			mfFadeInProgress = 0;
			
			mfFadeOutTime = 0;
			mfFadeOutProgress = 0;
			
			mGameInstance = new GameInstance(mGame, "PlayerSetupPlayground", /*bInTransit =*/ true);
			mGameInstance.GameMode = new PlaygroundMode(mGameInstance);
			mGameInstance.DisplayFullHUD = false;
			
			foreach(Player myPlayer in mGameInstance.Players.Values)
			{
				// Every player starts as not ready; the A press in Update clears this flag.
				myPlayer.IsDisabled = true;
				myPlayer.SkinIndex = mGame.PlayerSkinIndices[(int)myPlayer.PlayerIndex];
				// hack to make sure player picture is correct:
				myPlayer.Vehicle.UpdatePlayerSkinTexs();
			}
			// Started only after the players are set up, so the first frames already show the
			// chosen skins.
			mGameInstance.Start();
			
			mPlayerSetupPanelTex = mContent.Load<Texture2D>("Sprites/Menu/PlayerSetup/PlayerSetupPanel");
			mPlayerSetupNamePanelTex = mContent.Load<Texture2D>("Sprites/Menu/PlayerSetup/PlayerSetupNamePanel");
			mMenuControlPanelTex = mContent.Load<Texture2D>("Sprites/Menu/MenuControlPanel");
			mMenuFrameTex = mContent.Load<Texture2D>("Sprites/PauseMenu/SmallPauseMenuFrame");
			
			mMenu = new Menu(mGame, null);
			
			// 2 is the default when the title matches no case below; in that case miMinTeam keeps
			// whatever value it already had.
			miMaxTeam = 2;
			switch(mGame.ArenaSelect.LevelPack.Title)
			{
				case "Deathmatch":
					miMinTeam = 2;
					miMaxTeam = 4;
					break;
				case "Smashball":
					miMinTeam = 2;
					miMaxTeam = 2;
					break;
				case "Spot":
				case "Domination":
					miMinTeam = 2;
					miMaxTeam = 4;
					break;
			}
			// Only 2 and 4 have layouts; any other count would leave every offset at 0.
			maiTeamOffsets = new int[miMaxTeam];
			switch(miMaxTeam)
			{
				case 2:
					maiTeamOffsets[0] = 400;
					maiTeamOffsets[1] = 1100;
					break;
				case 4:
					maiTeamOffsets[0] = 0;
					maiTeamOffsets[1] = 400;
					maiTeamOffsets[2] = 1100;
					maiTeamOffsets[3] = 1500;
					break;
			}
			
			// The array is sized for stenciL.MaxTeams but only the first miMaxTeam entries are
			// loaded, e.g. 4 teams load SymbolTeam1 to SymbolTeam4.
			maTeamSymbolTexs = new Texture2D[stenciL.MaxTeams];
			for(int i = 0; i < miMaxTeam; i++)
			{
				maTeamSymbolTexs[i] = mContent.Load<Texture2D>("Sprites/Menu/SymbolTeam"+(i+1));
			}
			
			// init player teams:
			PlayerTeams = new Dictionary<int, int>();
			
			mMenuItemPlayerTex = mContent.Load<Texture2D>("Sprites/Menu/PlayerSetup/MenuItemPlayer");
			mMenuItemPlayerNoneTex = mContent.Load<Texture2D>("Sprites/Menu/PlayerSetup/MenuItemPlayerNone");
			
			mRightArrowTex = mContent.Load<Texture2D>("Sprites/Menu/RightArrow");
			mCursorAnim = new SmoothValue(0.8f, 1.0f, 0.6f, AnimationLoop.PingPong);
			
			mGame.PlayMusic(mGame.MenuSong);
			
			// Resets elapsed time so the time spent loading does not show up as one long first
			// frame.
			mGame.ResetElapsedTime();
		}
        
        public override void Stop()
        {
			mGameInstance.Stop();
			mGameInstance = null;
			
			// Releases all textures loaded through mContent in Start.
			mContent.Unload();
		}
        
        public override bool UpdateFadeIn(GameTime _time)
        {
			// Time is added before the check, and progress is updated only when it is still below
			// 1, so true comes one frame after progress reaches 1.
			mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;
			Update(_time); // hack: need this to update background for pause menu
			if(mfFadeInProgress < 1.0f)
			{
				mfFadeInProgress = mfFadeInTime*5.0f;
				
				return false;
			} else {
				return true;
			}
		}
        
        public override void DrawFadeIn()
        {
			// map the fade in/out progress to [0, 1]
            float p = (float)Math.Pow(1.0f - Math.Min(1.0f, mfFadeInProgress),2);
			
			Draw(p);
        }
        
        public override bool UpdateFadeOut(GameTime _time)
        {
			Update(_time); // hack: need this to update background for pause menu
			
			if(mfFadeOutProgress < 1.0f)
			{
				mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
				mfFadeOutProgress = mfFadeOutTime*5.0f;
				
				return false;
			} else {
				return true;
			}
		}
        public override void DrawFadeOut()
        {
			// map the fade in/out progress to [0, 1]
            float p = (float)Math.Pow(Math.Min(1.0f, mfFadeOutProgress),2);
			
			Draw(p);
        }
        
        public override void Update(GameTime _time)
        {
            float fT = (float)_time.ElapsedGameTime.TotalSeconds;
			
			// Pauses the playground while the window is inactive or the popup is open.
			mGameInstance.IsPaused = ! mGame.IsActive || mMenu.Stack.Count > 0;
			
			// True when no joined player is still disabled; this also holds when nobody has
			// joined, so the team count below must be checked too.
			bool bAllPlayersReady = !mGameInstance.Players.Any( kvp => 
				(PlayerTeams.ContainsKey(kvp.Key) && kvp.Value.IsDisabled));
			
			// Counts the distinct teams used by joined players, e.g. players 0 and 1 both on team
			// 0 give 1. A count above 0 means at least one player has joined.
			int iPlayerTeamCount = 0;
			bool[] bTeamFlags = new bool[miMaxTeam];
			foreach(Player myPlayer in mGameInstance.Players.Values)
			{
				if(PlayerTeams.ContainsKey((int)myPlayer.PlayerIndex) && !bTeamFlags[PlayerTeams[(int)myPlayer.PlayerIndex]])
				{
					iPlayerTeamCount++;
					bTeamFlags[PlayerTeams[(int)myPlayer.PlayerIndex]] = true;
				}
			}
			
			mbCanStartArena = bAllPlayersReady && iPlayerTeamCount > 0;
			
			if(mGame.IsActive)
			{
				if(mMenu.Stack.Count > 0)
				{
					mMenu.Update(fT);
					// Menu input is ignored while a state switch is running.
					if(!mGame.GameStateMgr.IsSwitching)
					{
						// Start or A only activates the entry when it has an Action.
						if((mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, mGame.PlayerInCharge.Value)) && mMenu.Stack.Peek()[mMenu.EntryIndex].Action != null)
						{
							mMenu.ActivateEntry();
						} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, mGame.PlayerInCharge.Value) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, mGame.PlayerInCharge.Value))
						{
							mMenu.PopMenu();
						} else if(mMenu.CanInteract)
						{
							// menu navigation:
							PlayerIndex pi;
							// A null player lets any gamepad move through the menu.
							if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, null, out pi) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, null, out pi))
							{
								mMenu.MoveDown();
							} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, null, out pi) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, null, out pi))
							{
								mMenu.MoveUp();
							} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, null, out pi) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, null, out pi))
							{
								mMenu.MoveLeft();
							} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, null, out pi) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, null, out pi))
							{
								mMenu.MoveRight();
							}
						}
					}
				} else {
					// start arena
					if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value) && mbCanStartArena && !mGame.GameStateMgr.IsSwitching)
					{
						mGame.MenuValidateSFX.Play();
						mGame.GameStateMgr.SwitchState(mGame.ArenaInGame);
					}
					
					// player skin
					PlayerIndex _pi;
					// LB steps the skin backwards and RB forwards, wrapping around and skipping
					// any index stored for a joined player, the player's own current skin
					// included.
					if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftShoulder, null, out _pi))
					{
						int playerIndex = (int)_pi;
						
						if(PlayerTeams.ContainsKey(playerIndex))
						{
							// get next skin index off this player
							
							int iNewSkinIndex = mGameInstance.Players[playerIndex].SkinIndex;
							bool bRepeatNeeded = true;
							
							// skip skins already chosen
							while(bRepeatNeeded)
							{
								iNewSkinIndex--;
								// Adding the length before the modulo keeps the index
								// non-negative, e.g. 0-1 becomes (-1+N)%N = N-1.
								iNewSkinIndex = (iNewSkinIndex + Player.PlayerSkinNames.Length) % Player.PlayerSkinNames.Length;
								
								// assume we're good:
								bRepeatNeeded = false;
								// check against others:
								foreach(int pii in PlayerTeams.Keys)
								{
									if(mGame.PlayerSkinIndices[pii] == iNewSkinIndex)
									{
										// it's taken, so loop again:
										bRepeatNeeded = true;
										break;
									}
								}
							}
							
							// Writes the skin both to the game-wide list and to the player, then
							// refreshes the vehicle textures.
							mGame.PlayerSkinIndices[playerIndex] = iNewSkinIndex;
							mGameInstance.Players[playerIndex].SkinIndex = iNewSkinIndex;
							mGameInstance.Players[playerIndex].Vehicle.UpdatePlayerSkinTexs();
						}
					} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.RightShoulder, null, out _pi))
					{
						int playerIndex = (int)_pi;
						
						if(PlayerTeams.ContainsKey(playerIndex))
						{
							// get next skin index off this player
							
							int iNewSkinIndex = mGameInstance.Players[playerIndex].SkinIndex;
							bool bRepeatNeeded = true;
							
							// skip skins already chosen
							while(bRepeatNeeded)
							{
								iNewSkinIndex++;
								iNewSkinIndex = (iNewSkinIndex + Player.PlayerSkinNames.Length) % Player.PlayerSkinNames.Length;
								
								// assume we're good:
								bRepeatNeeded = false;
								// check against others:
								foreach(int pii in PlayerTeams.Keys)
								{
									if(mGame.PlayerSkinIndices[pii] == iNewSkinIndex)
									{
										// it's taken, so loop again:
										bRepeatNeeded = true;
										break;
									}
								}
							}
							
							mGame.PlayerSkinIndices[playerIndex] = iNewSkinIndex;
							mGameInstance.Players[playerIndex].SkinIndex = iNewSkinIndex;
							mGameInstance.Players[playerIndex].Vehicle.UpdatePlayerSkinTexs();
						}
					} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, null, out _pi))
					{
						// The first A joins the player to team playerIndex % miMaxTeam (e.g.
						// player 3 with 2 teams goes to team 1). A second A marks the player
						// ready.
						int playerIndex = (int)_pi;
						
						if(!PlayerTeams.ContainsKey(playerIndex))
						{
							// player isn't assigned to a team; assign em:
							PlayerTeams[playerIndex] = playerIndex % miMaxTeam;
							
							// find that player an unused skin:
							int iNewSkinIndex = mGameInstance.Players[playerIndex].SkinIndex;
							while(true)
							{
								// assume we're good:
								bool bRepeatNeeded = false;
								// check against others:
								foreach(int pii in PlayerTeams.Keys)
								{
									// The player's own entry is skipped because it was just added
									// to PlayerTeams.
									if(pii != playerIndex && mGame.PlayerSkinIndices[pii] == iNewSkinIndex)
									{
										// it's taken, so loop again:
										bRepeatNeeded = true;
										break;
									}
								}
								
								if(bRepeatNeeded)
								{
									// Unlike LB and RB, the search starts at the current skin and
									// moves forward only if that skin is taken.
									iNewSkinIndex = (iNewSkinIndex + 1) % Player.PlayerSkinNames.Length;
								} else {
									// all is well
									break;
								}
							}
							
							mGame.PlayerSkinIndices[playerIndex] = iNewSkinIndex;
							mGameInstance.Players[playerIndex].SkinIndex = iNewSkinIndex;
							mGameInstance.Players[playerIndex].Vehicle.UpdatePlayerSkinTexs();
						} else {
							// The team is copied to the Player only when it gets ready, so team
							// changes made before that stay in PlayerTeams.
							mGameInstance.Players[playerIndex].PlayerTeam = PlayerTeams[playerIndex];
							mGameInstance.Players[playerIndex].IsDisabled = false; // set ready
							mGameInstance.Players[playerIndex].Vehicle.UpdatePlayerSkinTexs(); // bold the player pic
						}
					} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, null, out _pi) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, null, out _pi))
					{
						int playerIndex = (int)_pi;

						if(!mGameInstance.Players[playerIndex].IsDisabled)
						{
							// ready -> explode first:
							mGameInstance.Players[playerIndex].Vehicle.Explode(ExplodeReason.Damaged);
							mGameInstance.Players[playerIndex].IsDisabled = true;
						} else if(PlayerTeams.ContainsKey(playerIndex))
						{
							// not ready -> remove from team:
							PlayerTeams.Remove(playerIndex);
						} else {
							// not ready and not on team - back to main menu
							if(_pi == mGame.PlayerInCharge && !mGame.GameStateMgr.IsSwitching)
							{
								// In a random-order tournament the popup asks to abort instead of
								// going back to arena select.
								if(mGame.IsInTournament && mGame.TournamentLevelSelectMode == stenciL.LevelSelectMode.Random)
								{
									mMenu.Stack.Push(mGame.AbortTournamentMenu);
								} else {
									mGame.GameStateMgr.SwitchState(mGame.ArenaSelect);
								}
							}
						}
					} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, null, out _pi) ||
						mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, null, out _pi))
					{
						// team navigation
						if(PlayerTeams.ContainsKey((int)_pi) && mGameInstance.Players[(int)_pi].IsDisabled)
						{
							PlayerTeams[(int)_pi] = Math.Min(miMaxTeam-1, PlayerTeams[(int)_pi]+1);
						}
					} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, null, out _pi) ||
						mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, null, out _pi))
					{
						// team navigation
						if(PlayerTeams.ContainsKey((int)_pi) && mGameInstance.Players[(int)_pi].IsDisabled)
						{
							PlayerTeams[(int)_pi] = Math.Max(0, PlayerTeams[(int)_pi]-1);
						}
					} else if(mGame.GamePadMgr.WasButtonJustPressed(Buttons.X, null, out _pi, true))
					{
						int playerIndex = (int)_pi;
						// randomize team:
						if(PlayerTeams.ContainsKey(playerIndex) && mGameInstance.Players[playerIndex].IsDisabled)
						{
							int iOldTeam = PlayerTeams[playerIndex];
							int iNewTeam;
							do {
								iNewTeam = mGame.Random.Next(miMaxTeam);
							} while(iNewTeam == iOldTeam);
							
							PlayerTeams[playerIndex] = iNewTeam;
						}
					}
				}
            }
            
			// The playground is updated every frame; the pause set earlier decides whether it
			// advances.
			mGameInstance.Update(_time);
			mCursorAnim.Update((float)_time.ElapsedGameTime.TotalSeconds);
			
		}
		
        /// <summary>
        /// Draws with no fade overlay.
        /// </summary>
        public override void Draw()
		{
			Draw(0);
		}
		
		/// <summary>
		/// The fade value is the alpha of the black overlay: 0 draws none, 1 draws full black.
		/// </summary>
		private void Draw(float _fFadeProgress)
		{
			// draw game state:
			mGameInstance.Draw(DrawPlayerSetup); // hack
			
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred,
				BlendState.AlphaBlend,
				null,
				null,
				null,
				null,
				mGame.SpriteMatrix);
			
			if(mMenu.Stack.Count > 0)
			{
				// Centres the popup frame on the internal resolution.
				Vector2 offset = new Vector2(Resolution.InternalMode.Width/2f-mMenuFrameTex.Width/2f, Resolution.InternalMode.Height/2f-mMenuFrameTex.Height/2f);
				mGame.SpriteBatch.Draw(mMenuFrameTex, offset, Color.White);
				// draw menu over this (hack)
				mMenu.Draw(offset + new Vector2(50,150), Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int)mGame.PlayerInCharge.Value]]);
				
				// The title is always the cancel-tournament text, since that is the only menu
				// pushed here.
				string strTitle = Strings.CancelTournament;
				mGame.DrawBlurredText(mGame.BigFont, strTitle,
					new Vector2(Resolution.InternalMode.Width/2f - mGame.BigFont.MeasureString(strTitle).X/2f,
					offset.Y+75),
					Color.White);
			}
			
			Color faderColor = Color.Black*_fFadeProgress;
            mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0,
				Resolution.InternalMode.Width+1, Resolution.InternalMode.Height+1), faderColor);
			
			mGame.SpriteBatch.End();
		}
		
		/// <summary>
		/// Draws the name panel at x=800, which lists connected players who have not joined, then
		/// one panel per team. Rows are spaced 125 px apart by player index.
		/// </summary>
		private void DrawPlayerSetup()
		{
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred,
				BlendState.AlphaBlend,
				null,
				null,
				null,
				null,
				mGame.SpriteMatrix);
			
			mGame.SpriteBatch.Draw(mPlayerSetupNamePanelTex, new Vector2(800, 0), Color.White);
			
			foreach(Player myPlayer in mGameInstance.Players.Values)
			{
				int playerIndex = (int)myPlayer.PlayerIndex;
				
				if(!PlayerTeams.ContainsKey(playerIndex))
				{
					// Players whose pad is not connected get no join prompt.
					bool bConnected = mGame.GamePadMgr.GamePadStates[playerIndex].IsConnected;
					
					if(bConnected)
					{
						mGame.SpriteBatch.Draw(mGame.ButtonATex, new Vector2(842, 62+125*playerIndex), Color.White);
						
						mGame.DrawBlurredText(mGame.SmallFont, myPlayer.PlayerName, new Vector2(910, 60+125*playerIndex), Color.White);
						mGame.DrawBlurredText(mGame.SmallFont, Strings.PressToJoin, new Vector2(910, 90+125*playerIndex), Color.White*0.5f);
					}
				}
			}
			
			for(int i = 0; i < miMaxTeam; i++)
			{
				// team panel:
				mGame.SpriteBatch.Draw(mPlayerSetupPanelTex, new Vector2(maiTeamOffsets[i],0), Color.White);
				// team title:
				mGame.DrawBlurredText(mGame.MenuFont, String.Format(Strings.TeamName, i+1), new Vector2(maiTeamOffsets[i]+150,530));
				// symbol:
				mGame.SpriteBatch.Draw(maTeamSymbolTexs[i], new Vector2(maiTeamOffsets[i]+75,530), Color.White);
				
				// draw up to 4 player slots:
				foreach(Player myPlayer in mGameInstance.Players.Values)
				{
					int playerIndex = (int)myPlayer.PlayerIndex;
					
					// Every team panel has a row for every player; the filled slot in skin colour
					// appears only in that player's own team, and not-ready rows are drawn at half
					// alpha.
					Texture2D tex = PlayerTeams.ContainsKey(playerIndex) && PlayerTeams[playerIndex] == i ?
						mMenuItemPlayerTex :
						mMenuItemPlayerNoneTex;
					Color color = PlayerTeams.ContainsKey(playerIndex) && PlayerTeams[playerIndex] == i ?
						myPlayer.SkinColor : Color.White;
					
					mGame.SpriteBatch.Draw(tex, new Vector2(25+maiTeamOffsets[i], 25+125*playerIndex), color*(myPlayer.IsDisabled ? 0.5f : 1));
					
					if(PlayerTeams.ContainsKey(playerIndex) && PlayerTeams[playerIndex] == i)
					{
						mGame.SpriteBatch.Draw(myPlayer.PlayerPicture, new Vector2(25+maiTeamOffsets[i]+20, 60+125*playerIndex), Color.White);
						
						mGame.DrawBlurredText(mGame.SmallFont, myPlayer.PlayerName, new Vector2(125+maiTeamOffsets[i], 60+125*playerIndex), Color.White);
						mGame.DrawBlurredText(mGame.SmallFont, myPlayer.IsDisabled ? Strings.PlayerNotReady : Strings.PlayerReady, new Vector2(125+maiTeamOffsets[i], 90+125*playerIndex), Color.White*0.5f);
						
						if(myPlayer.IsDisabled)
						{
							mGame.SpriteBatch.Draw(mGame.ButtonATex, new Vector2(277+maiTeamOffsets[i]+20, 62+125*playerIndex), Color.White);
							
							// team nav arrows:
							if(i > 0)
							{
								mGame.SpriteBatch.Draw(mRightArrowTex, new Vector2(25+maiTeamOffsets[i],85+125*playerIndex),
									null, Color.White, 0.0f,
									new Vector2((float)mRightArrowTex.Width, (float)mRightArrowTex.Height)/2,
									mCursorAnim.CurrentValue, SpriteEffects.FlipHorizontally, 0);
							}
							if(i < miMaxTeam-1)
							{
								mGame.SpriteBatch.Draw(mRightArrowTex, new Vector2(400+maiTeamOffsets[i],85+125*playerIndex),
									null, Color.White, 0.0f,
									new Vector2((float)mRightArrowTex.Width, (float)mRightArrowTex.Height)/2,
									mCursorAnim.CurrentValue, SpriteEffects.None, 0);
							}
						} else {
							// Ready players see LB and RB hints for cycling skins.
							mGame.SpriteBatch.Draw(mGame.ButtonLBTex,
								new Vector2(277+maiTeamOffsets[i]+20-mGame.ButtonLBTex.Width/2f, 62+125*playerIndex), Color.White);
							mGame.SpriteBatch.Draw(mGame.ButtonRBTex,
								new Vector2(277+maiTeamOffsets[i]+20+mGame.ButtonRBTex.Width/2f, 62+125*playerIndex), Color.White);
						}
					}
				}
			}
			
			// Control hints are placed right to left from x=1775: each one moves left 30 px for a
			// gap, then the text width, then 60 px for the button icon.
			float iItemY = 800;
			mGame.SpriteBatch.Draw(mMenuControlPanelTex, new Vector2(1100,iItemY - 50), Color.White);
			
			float iItemX = 1775;
			
			// The Start hint appears only when the arena can start, and the later hints shift
			// right when it is missing.
			if(mbCanStartArena)
			{
				iItemX -= 30;
				iItemX -= mGame.SmallFont.MeasureString(Strings.MenuStartArena).X;
				mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuStartArena, new Vector2(iItemX, iItemY+10), Color.White);
				iItemX -= 60;
				mGame.SpriteBatch.Draw(mGame.ButtonStartTex, new Vector2(iItemX, iItemY), Color.White);
			}
			
			iItemX -= 30;
			iItemX -= mGame.SmallFont.MeasureString(Strings.MenuBack).X;
			mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuBack, new Vector2(iItemX, iItemY+10), Color.White);
			iItemX -= 60;
			mGame.SpriteBatch.Draw(mGame.ButtonBTex, new Vector2(iItemX, iItemY), Color.White);
			
			iItemX -= 30;
			iItemX -= mGame.SmallFont.MeasureString(Strings.RandomTeam).X;
			mGame.DrawBlurredText(mGame.SmallFont, Strings.RandomTeam, new Vector2(iItemX, iItemY+10), Color.White);
			iItemX -= 60;
			mGame.SpriteBatch.Draw(mGame.ButtonXTex, new Vector2(iItemX, iItemY), Color.White);			
			
			mGame.SpriteBatch.End();
		}
	}
}
