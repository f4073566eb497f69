/*
 * Holds the global state for the whole program: audio volumes and language taken from settings,
 * resolution-dependent sprite transforms, shared fonts, textures and sounds, every game state
 * object, and tournament progress. Initialize builds the save handler, the states and the sign-in
 * handlers. LoadContent then loads the assets and switches to the Intro state, so the asset
 * properties stay null until it has run. Each frame, Update advances the achievement popups and
 * opens any pending sign-in prompt. Draw clears the screen, draws the current state inside the
 * game viewport and puts popups on top. Tournament rounds go through SetupTournament and
 * SetupNextTournamentRound, which both hand off to ChooseNextTournamentLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using NuclearWinter;
using NuclearWinter.GameFlow;

using VectorUI;

using VectorLevel;
using VectorLevel.Entities;
using VectorLevel.LevelPack;

using stenciL.i18n;

namespace stenciL
{
	public class stenciL : NuclearGame
	{
		public Random Random = new Random();

		public Matrix SpriteMatrix;
		public RasterizerState ScissorRasterizerState;

		public const int MaxPlayers = 4;
		public const int MaxTeams = 4;

		public const int CampaignLevelCount = 10;
		public const int TrialCampaignLevelCount = 3;

		public enum LevelSelectMode
		{
			Random,
			WinnerChooses,
			LoserChooses
		}

		public GamerStats GamerStats;

		public BravoNorSaveHandler SaveDataHandler;

		private List<AchievementPopup> mlAchievementPopups;

		public int[] PlayerSkinIndices;
		public List<LevelPack> LevelPacks;

		public bool IsTrialMode;

		public stenciL()
			: base(TargetPlatform.Xbox360)
		{
			// check trial mode
			IsTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;

			Content.RootDirectory = "Content";
			// 166667 ticks of 100 ns each is about 16.67 ms per frame.
			TargetElapsedTime = TimeSpan.FromTicks(166667); // 60 Hz
		}

		public void SetupI18n(string _strLangName)
		{
			// CultureInfo throws for an unknown culture name, so the name must be a valid culture
			// identifier.
			CultureInfo localCulture = new CultureInfo(_strLangName);
			Strings.Culture = localCulture;
			InGameStrings.Culture = localCulture;
			AchievementStrings.Culture = localCulture;
		}

		protected override void Initialize()
		{
			GamerStats = new GamerStats();

			// Both fields refer to the same handler object, so the base class and this class read
			// the same settings.
			NuclearSaveHandler = SaveDataHandler = new BravoNorSaveHandler(this);

			// load the game settings
			NuclearSaveHandler.LoadGameSettings();

			// set the game volumes based on settings
			SoundEffect.MasterVolume = (float)SaveDataHandler.SFXVolume / 100f;

			MediaPlayer.Volume = (float)SaveDataHandler.MusicVolume / 100f;

			// setup language
			SetupI18n(SaveDataHandler.SupportedLanguages[(int)SaveDataHandler.Language]);

			// default resolution and viewport initialization
			Resolution.Initialize(Graphics);
			// Must run after the save handler is loaded and Resolution is initialized, since the
			// matrix reads ScreenSizeFactor and the resolution mode.
			ResetSpriteMatrix();

			// mouse
			IsMouseVisible = false;

			// render states
			GraphicsDevice.DepthStencilState = DepthStencilState.None;
			GraphicsDevice.BlendState = BlendState.AlphaBlend;
			GraphicsDevice.RasterizerState = RasterizerState.CullNone;

			// needed to support scissor testing with sprite batch
			ScissorRasterizerState = new RasterizerState();
			ScissorRasterizerState.ScissorTestEnable = true;

			mlAchievementPopups = new List<AchievementPopup>();
			// preload those
			Content.Load<Texture2D>("Sprites/InGame/HUD/AchievementFrame");
			Content.Load<SoundEffect>("Sounds/AchievementUnlocked");

			mGamerSignedInHandler = new EventHandler<SignedInEventArgs>(GamerSignedIn);
			mGamerSignedOutHandler = new EventHandler<SignedOutEventArgs>(GamerSignedOut);
			SignedInGamer.SignedIn += mGamerSignedInHandler;
			SignedInGamer.SignedOut += mGamerSignedOutHandler;

			// create the different game states
			Intro = new GameStates.GameStateIntro(this);
			MainMenu = new GameStates.GameStateMainMenu(this);
			ArenaStats = new GameStates.GameStateArenaStats(this);
			Achievements = new GameStates.GameStateAchievements(this);
			Controls = new GameStates.GameStateControls(this);
			Credits = new GameStates.GameStateCredits(this);
			TournamentSetup = new GameStates.GameStateTournamentSetup(this);
			TournamentPodium = new GameStates.GameStateTournamentPodium(this);
			GameModeSelect = new GameStates.GameStateGameModeSelect(this);
			ArenaSelect = new GameStates.GameStateArenaSelect(this);
			PlayerSetup = new GameStates.GameStatePlayerSetup(this);
			ArenaInGame = new GameStates.GameStateArenaInGame(this);
			CampaignLevelSelect = new GameStates.GameStateCampaignLevelSelect(this);
			CampaignInGame = new GameStates.GameStateCampaignInGame(this);

			PlayerInCharge = null;

			PlayerSkinIndices = new int[MaxPlayers];
			// By default player 0 gets skin 0, player 1 skin 1, and so on.
			for (int iPlayer = 0; iPlayer < MaxPlayers; iPlayer++)
				PlayerSkinIndices[iPlayer] = iPlayer;

			Components.Add(new GamerServicesComponent(this));

			base.Initialize();
		}

		public void ResetSpriteMatrix()
		{
			// Row vectors apply these matrices from left to right: scale to the output resolution,
			// move the screen centre (shifted by the viewport's Y offset) to the origin, shrink by
			// ScreenSizeFactor, then move back. Everything shrinks toward the centre; with a width
			// of 1280 and a factor of 1.25, x=0 maps to -640/1.25+640 = 128.
			SpriteMatrix =
				Resolution.Scale *
				Matrix.CreateTranslation(-Resolution.Mode.Width / 2f, -(Resolution.Mode.Height / 2f - (float)Resolution.Viewport.Y), 0) *
				Matrix.CreateScale(1f / SaveDataHandler.ScreenSizeFactor, 1f / SaveDataHandler.ScreenSizeFactor, 1f) *
				Matrix.CreateTranslation(Resolution.Mode.Width / 2f, Resolution.Mode.Height / 2f - (float)Resolution.Viewport.Y, 0);
		}

		public float InternalToScreenX(float _fX)
		{
			// Shrinks toward the centre like the sprite matrix, then multiplies by the
			// Mode-to-InternalMode width ratio. With a factor of 1, Mode width 1920 and
			// InternalMode width 1280, x=640 becomes 960.
			return ((_fX - Resolution.Mode.Width / 2f) / SaveDataHandler.ScreenSizeFactor + Resolution.Mode.Width / 2f)
				* ((float)Resolution.Mode.Width / (float)Resolution.InternalMode.Width);
		}

		public float InternalToScreenY(float _fY)
		{
			// Multiplied by the same width ratio that InternalToScreenX uses.
			return ((_fY - Resolution.Mode.Height / 2f) / SaveDataHandler.ScreenSizeFactor + Resolution.Mode.Height / 2f)
				* ((float)Resolution.Mode.Width / (float)Resolution.InternalMode.Width);
		}

		public float ModeToScreenY(float _fY)
		{
			// Does only the centre shrink, with no internal-to-mode ratio and no viewport offset;
			// with height 720 and factor 1.25, y=0 maps to 72.
			return (_fY - Resolution.Mode.Height / 2f) / SaveDataHandler.ScreenSizeFactor + Resolution.Mode.Height / 2f;
		}

		public void StartGamePurchase()
		{
			// PlayerInCharge.Value throws if no player is in charge, so a controlling player must
			// be set before this is called.
			SignedInGamer signedInPlayer = Gamer.SignedInGamers[PlayerInCharge.Value];
			try
			{
				// Opens the marketplace only for a signed-in gamer who may purchase content; every
				// other case, including a privilege exception, leads to the sign-in prompt.
				if (signedInPlayer != null && signedInPlayer.Privileges.AllowPurchaseContent)
				{
					Guide.ShowMarketplace(PlayerInCharge.Value);
				}
				else
				{
					AskSignInForPurchase();
				}
			}
			catch (GamerPrivilegeException)
			{
				AskSignInForPurchase();
			}
		}

		private void AskSignInForPurchase()
		{
			// Button 0 is "sign in", which SignInMsgBoxCallback tests for.
			List<string> messageBoxButtons = new List<string>();
			messageBoxButtons.Add(Strings.SignIn);
			messageBoxButtons.Add(Strings.CancelPurchase);

			Guide.BeginShowMessageBox(PlayerInCharge.Value, Strings.LiveProfileRequiredTitle, Strings.LiveProfileRequiredInfo,
				messageBoxButtons,
				0,
				MessageBoxIcon.Error,
				SignInMsgBoxCallback,
				null);
		}

		bool mbDisplaySignIn;

		/// <summary>
		/// Runs when the message box closes. It only sets the sign-in flag, which stays true until
		/// Update shows the sign-in screen and clears it.
		/// </summary>
		public void SignInMsgBoxCallback(IAsyncResult _result)
		{
			int? which = Guide.EndShowMessageBox(_result);
			if (mbDisplaySignIn == false)
				mbDisplaySignIn = (which == 0);
		}

		private EventHandler<SignedInEventArgs> mGamerSignedInHandler;
		private EventHandler<SignedOutEventArgs> mGamerSignedOutHandler;

		private void GamerSignedIn(object sender, SignedInEventArgs e)
		{
			// A gamertag that already has an entry keeps its existing stats when it signs in
			// again.
			if (GamerStats.GamerStatsData.ContainsKey(e.Gamer.Gamertag) == false)
			{
				GamerStats.GamerStatsData[e.Gamer.Gamertag] = new GamerStatsData(e.Gamer.Gamertag);
			}
		}

		private void GamerSignedOut(object sender, SignedOutEventArgs e)
		{

		}

		protected override void OnActivated(object sender, EventArgs args)
		{
			base.OnActivated(sender, args);

			// Forwards activation to the current state if the manager and a state already exist.
			if (GameStateMgr != null && GameStateMgr.CurrentState != null)
			{
				GameStateMgr.CurrentState.OnActivated();
			}

			// Reapplies the render states set in Initialize.
			GraphicsDevice.DepthStencilState = DepthStencilState.None;
			GraphicsDevice.BlendState = BlendState.AlphaBlend;


			// Re-reads trial mode on every activation, not only at construction.
			IsTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
		}

		protected override void OnExiting(object sender, EventArgs args)
		{
			base.OnExiting(sender, args);
		}

		protected override void LoadContent()
		{
			// loading the level packs
			LevelPacks = new List<LevelPack>();
			// The order of the packs matters: GameModeSelect.GameModeIndex is used as an index
			// into this list.
			LevelPacks.Add(Content.Load<LevelPack>("Levels/Smashball"));
			LevelPacks.Add(Content.Load<LevelPack>("Levels/Deathmatch"));
			LevelPacks.Add(Content.Load<LevelPack>("Levels/Spot"));

			// reset the tournament data
			TournamentRoundIndex = 0;
			TournamentRoundMax = 0;
			TournamentLevelSelectMode = LevelSelectMode.Random;

			// pad
			WhitePixelTex = Content.Load<Texture2D>("Sprites/WhitePixel");
			ButtonATex = Content.Load<Texture2D>("Sprites/Menu/PadButtonA");
			ButtonBTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonB");
			ButtonXTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonX");
			ButtonYTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonY");
			ButtonStartTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonStart");
			ButtonLBTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonLB");
			ButtonRBTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonRB");
			ButtonLTTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonLT");
			ButtonRTTex = Content.Load<Texture2D>("Sprites/Menu/PadButtonRT");

			// sound and musics
			MenuSelectSFX = Content.Load<SoundEffect>("Sounds/MenuSelect");
			MenuValidateSFX = Content.Load<SoundEffect>("Sounds/MenuValidate");
			MenuBackSFX = Content.Load<SoundEffect>("Sounds/MenuBack");
			MenuSong = Content.Load<Song>("Musics/Menu");
			ArenaSong = Content.Load<Song>("Musics/Arena01");
			CampaignSong = Content.Load<Song>("Musics/Campaign01");

			// fonts
			MenuFont = Content.Load<SpriteFont>("Fonts/Menu");
			BigFont = Content.Load<SpriteFont>("Fonts/Big");
			SmallFont = Content.Load<SpriteFont>("Fonts/Small");
			AnnouncementFont = Content.Load<SpriteFont>("Fonts/Announcement");
			AnnouncementStrokeFont = Content.Load<SpriteFont>("Fonts/AnnouncementStroke");
			TerminalFont = Content.Load<SpriteFont>("Fonts/Terminal");

			UIStyle = new UIStyle();
			UIStyle.Font = MenuFont;
			UIStyle.SmallFont = SmallFont;
			UIStyle.MenuValidateSFX = MenuValidateSFX;
			UIStyle.MenuClickSFX = MenuSelectSFX;
			// Matrix is a value type, so UIStyle keeps the matrix as it is at this moment; a later
			// ResetSpriteMatrix leaves this copy unchanged.
			UIStyle.SpriteMatrix = SpriteMatrix;

			// creates a specific menu for in game to confirm tournament abortion
			AbortTournamentMenu = new List<MenuEntry>();
			AbortTournamentMenu.Add(new MenuEntry(Strings.MenuItemResume, new Action<Menu>(OnAbortTournamentMenuItemResume)));
			AbortTournamentMenu.Add(new MenuEntry(Strings.MenuItemExit, new Action<Menu>(OnAbortTournamentMenuItemExit)));

			// Switching to Intro comes last so that every asset and the menu above are in place
			// first.
			GameStateMgr.SwitchState(Intro);
		}

		public override string GetUIString(string _strId)
		{
			// Falls back to the id itself when the resource has no entry for it.
			return Strings.ResourceManager.GetString(_strId, Strings.Culture) ??
											_strId;
		}

		private void OnAbortTournamentMenuItemResume(Menu _menu)
		{
			// Removes the abort menu from its stack and resumes play.
			_menu.Stack.Pop();
		}

		private void OnAbortTournamentMenuItemExit(Menu _menu)
		{
			GameStateMgr.SwitchState(MainMenu);
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime _time)
		{
			base.Update(_time);

			// update the achievement popups if necessary
			UpdateAchievementPopups((float)_time.ElapsedGameTime.TotalSeconds);

			// check if login requested
			if (mbDisplaySignIn && !Guide.IsVisible)
			{
				mbDisplaySignIn = false;
				Guide.ShowSignIn(1, true);
			}
		}

		private void UpdateAchievementPopups(float _fElapsedTime)
		{
			int index = 0;
			// The index only moves on when a popup is kept, so after a removal the next popup, now
			// at the same index, is updated in the same pass. Each popup gets its current index,
			// so the remaining popups move up a slot; with three popups, if the first finishes,
			// the old second one is updated as index 0.
			while (index < mlAchievementPopups.Count)
			{
				AchievementPopup current = mlAchievementPopups[index];
				if (!current.Update(_fElapsedTime, index))
				{
					// remove the element
					mlAchievementPopups.RemoveAt(index);
				}
				else
				{
					index++;
				}
			}
		}

		protected override void Draw(GameTime _time)
		{
			// Clears the whole default viewport to black first, so any area outside the game
			// viewport stays black.
			GraphicsDevice.Viewport = Resolution.DefaultViewport;
			GraphicsDevice.Clear(Color.Black);

			GraphicsDevice.Viewport = Resolution.Viewport;
			base.Draw(_time);

			// extra draw call to handle achievement popups
			if (mlAchievementPopups.Count > 0)
			{
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, SpriteMatrix);
				foreach (AchievementPopup item in mlAchievementPopups)
				{
					item.Draw();
				}
				SpriteBatch.End();
			}
		}

		public bool UnlockAchievement(Achievements.Achievement _achievement)
		{
			// Shows a popup and returns true only when the save handler reports the unlock
			// succeeded; otherwise nothing changes and it returns false.
			if (SaveDataHandler.UnlockAchievement(_achievement))
			{
				string strAchievement = _achievement.ToString();

				// Resource keys are the enum name followed by "Name" or "Description".
				string strName = AchievementStrings.ResourceManager.GetString(strAchievement + "Name", AchievementStrings.Culture);
				string strDesc = AchievementStrings.ResourceManager.GetString(strAchievement + "Description", AchievementStrings.Culture);

				// The popup's slot is the number of popups already showing, so it stacks below
				// them.
				mlAchievementPopups.Add(new AchievementPopup(this, strName, strDesc, mlAchievementPopups.Count));
				return true;
			}

			return false;
		}

		public bool IsInTournament
		{
			// A round maximum of zero means no tournament; ResetTournament and LoadContent set it
			// to zero.
			get { return TournamentRoundMax > 0; }
		}

		public int TournamentRoundIndex { get; private set; }
		public int TournamentRoundMax { get; private set; }
		public LevelSelectMode TournamentLevelSelectMode { get; private set; }
		public int[] TournamentPlayerVictories;

		public void ResetTournament()
		{
			TournamentRoundMax = 0;
			TournamentRoundIndex = 0;
		}

		/// <summary>
		/// Sets up a new tournament and immediately switches to the state for picking the first
		/// level. The round index isn't changed here; it is zero after LoadContent or
		/// ResetTournament.
		/// </summary>
		public void SetupTournament(int _iMaxRounds, LevelSelectMode _levelSelectMode)
		{
			TournamentRoundMax = _iMaxRounds;
			TournamentLevelSelectMode = _levelSelectMode;
			// Victory counts are rebuilt for every tournament, one slot per possible player.
			TournamentPlayerVictories = new int[MaxPlayers];
			ChooseNextTournamentLevel();
		}

		/// <summary>
		/// Records the result of the round that just ended, then moves to the next level if rounds
		/// remain. When the index reaches the maximum, no state switch happens here.
		/// </summary>
		public void SetupNextTournamentRound()
		{
			TournamentRoundIndex++;

			int winningTeam = ArenaInGame.GameMode.GetWinningTeam().TeamIndex;

			// update victory counter
			foreach (KeyValuePair<int, int> playerTeam in PlayerSetup.PlayerTeams)
			{
				int iPlayer = playerTeam.Key;
				int iTeam = playerTeam.Value;

				if (iTeam == winningTeam)
					TournamentPlayerVictories[iPlayer]++;
			}

			// go to next level if there's still one to play
			if (TournamentRoundIndex < TournamentRoundMax)
			{
				ChooseNextTournamentLevel();
			}
		}

		private void ChooseNextTournamentLevel()
		{
			switch (TournamentLevelSelectMode)
			{
				// Picks a random pack, then a random level within it, clears any chosen rules, and
				// goes straight to player setup without mode selection.
				case LevelSelectMode.Random:
					GameModeSelect.GameModeIndex = Random.Next(LevelPacks.Count);
					ArenaSelect.LevelPack = LevelPacks[GameModeSelect.GameModeIndex];
					ArenaInGame.LevelName = ArenaSelect.LevelPack.Levels[Random.Next(ArenaSelect.LevelPack.Levels.Count)].Filepath;
					ArenaSelect.GameModeRulesDef = null;
					ArenaSelect.GameModeRules = null;
					GameStateMgr.SwitchState(PlayerSetup);
					break;

				case LevelSelectMode.WinnerChooses:
					// In round 0 the current PlayerInCharge keeps control. In later rounds a
					// random player from the winning team gets it.
					if (TournamentRoundIndex != 0)
					{
						int winningTeam = ArenaInGame.GameMode.GetWinningTeam().TeamIndex;
						List<PlayerIndex> winningPlayerIndices = new List<PlayerIndex>();
						foreach (KeyValuePair<int, int> playerTeam in PlayerSetup.PlayerTeams)
						{
							int iPlayer = playerTeam.Key;
							int iTeam = playerTeam.Value;
							if (iTeam == winningTeam)
								winningPlayerIndices.Add((PlayerIndex)iPlayer);
						}
						PlayerInCharge = winningPlayerIndices[Random.Next(winningPlayerIndices.Count)];
					}
					GameStateMgr.SwitchState(GameModeSelect);
					break;
				case LevelSelectMode.LoserChooses:
					if (TournamentRoundIndex != 0)
					{
						int winningTeam = ArenaInGame.GameMode.GetWinningTeam().TeamIndex;
						List<PlayerIndex> losingPlayerIndices = new List<PlayerIndex>();
						foreach (KeyValuePair<int, int> playerTeam in PlayerSetup.PlayerTeams)
						{
							int iPlayer = playerTeam.Key;
							int iTeam = playerTeam.Value;
							if (iTeam != winningTeam)
								losingPlayerIndices.Add((PlayerIndex)iPlayer);
						}
						// If every player was on the winning team, PlayerInCharge stays as it was.
						if (losingPlayerIndices.Count > 0)
							PlayerInCharge = losingPlayerIndices[Random.Next(losingPlayerIndices.Count)];
					}
					GameStateMgr.SwitchState(GameModeSelect);
					break;
			}
		}

		// game states
		public GameStates.GameStateIntro Intro { get; private set; }
		public GameStates.GameStateMainMenu MainMenu { get; private set; }
		public GameStates.GameStateArenaStats ArenaStats { get; private set; }
		public GameStates.GameStateAchievements Achievements { get; private set; }
		public GameStates.GameStateControls Controls { get; private set; }
		public GameStates.GameStateCredits Credits { get; private set; }
		public GameStates.GameStateTournamentSetup TournamentSetup { get; private set; }
		public GameStates.GameStateTournamentPodium TournamentPodium { get; private set; }
		public GameStates.GameStateGameModeSelect GameModeSelect { get; private set; }
		public GameStates.GameStateArenaSelect ArenaSelect { get; private set; }
		public GameStates.GameStatePlayerSetup PlayerSetup { get; private set; }
		public GameStates.GameStateArenaInGame ArenaInGame { get; private set; }
		public GameStates.GameStateCampaignLevelSelect CampaignLevelSelect { get; private set; }
		public GameStates.GameStateCampaignInGame CampaignInGame { get; private set; }

		// tiles
		public Texture2D WhitePixelTex { get; private set; }

		// pad
		public Texture2D ButtonATex { get; private set; }
		public Texture2D ButtonBTex { get; private set; }
		public Texture2D ButtonXTex { get; private set; }
		public Texture2D ButtonYTex { get; private set; }
		public Texture2D ButtonStartTex { get; private set; }
		public Texture2D ButtonLBTex { get; private set; }
		public Texture2D ButtonRBTex { get; private set; }
		public Texture2D ButtonLTTex { get; private set; }
		public Texture2D ButtonRTTex { get; private set; }

		// audio
		public Song MenuSong { get; private set; }
		public Song ArenaSong { get; private set; }
		public Song CampaignSong { get; private set; }
		public SoundEffect MenuSelectSFX { get; private set; }
		public SoundEffect MenuValidateSFX { get; private set; }
		public SoundEffect MenuBackSFX { get; private set; }

		// fonts
		public SpriteFont MenuFont { get; private set; }
		public SpriteFont BigFont { get; private set; }
		public SpriteFont SmallFont { get; private set; }
		public SpriteFont AnnouncementFont { get; private set; }
		public SpriteFont AnnouncementStrokeFont { get; private set; }
		public SpriteFont TerminalFont { get; private set; }

		// ui
		public UIStyle UIStyle { get; private set; }
		public List<MenuEntry> AbortTournamentMenu { get; private set; }
	}
}
