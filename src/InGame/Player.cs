/*
 * Holds one local player's identity, team, skin, input and per-match counters. The constructor
 * sets the skin to the player's slot and then calls ResetInGame, which clears the vehicle, frame
 * and streaks for a new match. ReadInputFromController snapshots the game pad for this player's
 * index into InputState and keeps the prior snapshot in PreviousInputState. AddFrag and Update
 * together count frags made within five seconds of each other in RecentFrags.
 */
namespace stenciL.InGame
{
	#region Using Statements
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using GameModes;
	using GameObjects;
	using i18n;
	using SpriteSheetRuntime;
	using HUD;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.GamerServices;

	using Box2D.XNA;
	
	using VectorLevel.Entities;
	#endregion

	public class Player
	{
		#region Constants
		public const string SmashDamageSkinName = "Gravitron";
		/// <summary>
		/// This window is measured in seconds.
		/// </summary>
		private const float sfMultiFragDuration = 5f;
		#endregion

		#region Properties
		public bool IsDisabled;
		public int SkinIndex;
		/// <summary>
		/// It is set only in the constructor and indexes pad states, signed-in gamers and the guest
		/// name suffix.
		/// </summary>
		public PlayerIndex PlayerIndex { get; private set; }
		public int PlayerTeam { get; set; }
		public Texture2D PlayerPicture { get; set; }
		
		public PlayerInputState InputState;
		public PlayerInputState PreviousInputState;

		#region Controlled vehicle and HUD
		public Vehicle Vehicle;
		public PlayerFrame PlayerFrame;
		#endregion

		#region Name and model
		public string PlayerName
		{
			get 
			{ 
				// Returns the signed-in gamertag when one exists, otherwise the guest name built
				// in the constructor.
				if (null != Gamer.SignedInGamers[PlayerIndex])
					return Gamer.SignedInGamers[PlayerIndex].Gamertag;
				else
					return mstrGuestPlayerName;
			}
		}

		/// <summary>
		/// Both arrays are indexed by SkinIndex, so they must keep the same order and length, and
		/// SkinIndex must stay below 7.
		/// </summary>
		public static string[] PlayerSkinNames = new string[] 
		{ 
			"Green", //Player 1 
			"Red", //Player 2 
			"Orange", //Player 3 
			"Blue", //Player 4 
			"Yellow", //Player 5
			"Purple", //Player 6
			"Silver", //Player 7
		};
		public static Color[] PlayerSkinColors = new Color[] 
		{ 
			new Color(118, 200, 20), //Player 1 
			new Color(200, 50, 20), //Player 2 
			new Color(236, 131, 0), //Player 3 
			new Color(22, 169, 222), //Player 4 
			new Color(235, 231, 34), //Player 5
			new Color(225, 147, 219), //Player 6
			new Color(224, 224, 224), // Player 7
		};

		public static Color SmashDamageSkinColor = new Color(157, 108, 206);

		public string SkinName { get { return PlayerSkinNames[SkinIndex]; } }
		public Color SkinColor { get { return PlayerSkinColors[SkinIndex]; } }

		private string mstrGuestPlayerName;
		#endregion

		private GameInstance mGameInstance;

		#region Frags and streaks
		public int RecentFrags { get; private set; }
		private float mfMultiFragTimer;

		public Dictionary<PlayerIndex, int> Fraggers;
		public Dictionary<PlayerIndex, int> Frags;

		public int CurrentGoalStreak, CurrentKillStreak, CurrentSpotStreak;
		public int LongerDomination;

		public int PickedUpSpots;
		#endregion
		#endregion

		#region Constructors
		public Player(GameInstance _gameInstance, PlayerIndex _playerIndex, Texture2D _picture, int _iPlayerTeam)
		{
			this.mGameInstance = _gameInstance;
			
			InputState = new PlayerInputState();
			PreviousInputState = new PlayerInputState();

			PlayerIndex = _playerIndex;
			// ResetInGame replaces this frame, so the constructor ends with the frame created
			// there.
			PlayerFrame = new PlayerFrame(mGameInstance, this);

			// The default skin matches the slot: PlayerIndex.One gives 0, which is Green.
			this.SkinIndex = (int)_playerIndex;

			PlayerPicture = _picture;

			PlayerTeam = _iPlayerTeam;

			IsDisabled = false;
			Fraggers = new Dictionary<PlayerIndex, int>();
			Frags = new Dictionary<PlayerIndex, int>();

			// PlayerIndex is zero-based, so PlayerIndex.One gets the suffix 1.
			mstrGuestPlayerName = Strings.GuestPlayerName + (int)(_playerIndex + 1);
			ResetInGame();
		}
		#endregion

		#region Methods
		public void ResetInGame()
		{
			Vehicle = null;
			PlayerFrame = new PlayerFrame(mGameInstance, this);
			
			RecentFrags = 0;
			CurrentGoalStreak = 0;
			CurrentKillStreak = 0;
			CurrentSpotStreak = 0;
			PickedUpSpots = 0;
			mfMultiFragTimer = 0f;
		}
 
		public void Update(float _fElapsedTime)
		{ 
			// The timer counts down and stops at zero.
			mfMultiFragTimer = Math.Max(0, mfMultiFragTimer - _fElapsedTime);            
		}
		
		public void ReadInputFromController(bool _bIsKeyboard)
		{
			// InputState is replaced with a new object below rather than modified, so
			// PreviousInputState keeps the last frame's values.
			PreviousInputState = InputState;
			
			GamePadState state = mGameInstance.Game.GamePadMgr.GamePadStates[(int)PlayerIndex];
			
			// The last flag is true only while DPadDown and both shoulders are held together.
			InputState = new PlayerInputState(state.IsButtonDown(Buttons.LeftThumbstickLeft), state.IsButtonDown(Buttons.LeftThumbstickRight), state.ThumbSticks.Left.X, state.IsButtonDown(Buttons.B), state.IsButtonDown(Buttons.LeftShoulder), state.IsButtonDown(Buttons.RightShoulder), state.IsButtonDown(Buttons.A), state.IsButtonDown(Buttons.X), state.IsButtonDown(Buttons.LeftTrigger), state.IsButtonDown(Buttons.RightTrigger), state.IsButtonDown(Buttons.Y), (state.IsButtonDown(Buttons.DPadDown) && state.IsButtonDown(Buttons.LeftShoulder) && state.IsButtonDown(Buttons.RightShoulder)));

		}

		public void DisplayInfo(string _strInfo)
		{
			PlayerFrame.DisplayInfo(_strInfo);
		}

		public void AddFrag()
		{
			// Example: frags at t=0 and t=3 give RecentFrags 2; the timer then runs out at t=8, so
			// a frag at t=9 resets the count to 1.
			if (mfMultiFragTimer > 0f)
				RecentFrags++;
			else
				RecentFrags = 1;

			mfMultiFragTimer = sfMultiFragDuration;
		}
		#endregion
	}
}
