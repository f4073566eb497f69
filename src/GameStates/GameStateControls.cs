/*
 * Runs a controls screen: a live playground game instance plays behind a controls image and a
 * "done" prompt, and pressing Start returns to the main menu. Start builds the instance, applies
 * each player's selected skin, loads the textures and plays menu music. Stop tears the instance
 * down and unloads the content. During fades the instance keeps updating, and fade progress
 * advances at five times the elapsed seconds, so each fade takes about 0.2 s. Every draw path goes
 * through Draw(float), which renders the instance with DrawHUD as its HUD callback and then lays a
 * black overlay over the screen.
 */
namespace stenciL.GameStates
{
	#region Using Statements
	using System;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Input;
	using i18n;
	using InGame.GameModes;
	using NuclearWinter;
    using NuclearWinter.GameFlow;
    using static NuclearWinter.Resolution;
    using SpriteSheetRuntime;
    using VectorLevel.LevelPack;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework;
	using InGame;
	#endregion

	public class GameStateControls : GameState
	{
        #region Properties
        public LevelPack LevelPack;
        #endregion

        #region Variables
        stenciL mGame;
		ContentManager mContent;
		float mfFadeInTime, mfFadeInProgress;
		float mfFadeOutTime, mfFadeOutProgress;
		Texture2D mMenuControlPanelTex;
		Texture2D mControlsTex;
		GameInstance mGameInstance;
		#endregion

		#region Constructors
		public GameStateControls(stenciL _game)
			: base(_game)
		{
			mGame = _game;
			// A private content manager lets Stop unload only the textures this screen loaded.
			mContent = new ContentManager(mGame.Services, "Content");
		}
		#endregion

		#region State management
		public override void Start()
		{
			mfFadeInTime = 0f;
			mfFadeInProgress = 0f;			
			mfFadeOutTime = 0f;
			mfFadeOutProgress = 0f;

			// A fresh instance is built on every Start, and Stop sets it to null, so Start must
			// run before any Update or Draw.
			mGameInstance = new GameInstance(mGame, "ControlsPlayground", true);
			mGameInstance.GameMode = new PlaygroundMode(mGameInstance);
			mGameInstance.DisplayFullHUD = false;

			foreach (Player player in mGameInstance.Players.Values)
			{
				// The skin comes from the game-wide selection indexed by player slot, and the
				// vehicle is then asked to refresh for the new index.
				player.SkinIndex = mGame.PlayerSkinIndices[(int)player.PlayerIndex];
				player.Vehicle.UpdatePlayerSkinTexs();
			}

			mGameInstance.Start();

			mMenuControlPanelTex = mContent.Load<Texture2D>("Sprites/Menu/MenuControlPanel");

            mControlsTex = mContent.Load<Texture2D>("Sprites/Menu/Controls");

			mGame.PlayMusic(mGame.MenuSong);
			// Resets the game's elapsed-time measure after loading, so the first update does not
			// see the load time as one large step.
			mGame.ResetElapsedTime();
		}

		public override void Stop()
		{
			mGameInstance.Stop();
			mGameInstance = null;


			// After this, both texture fields refer to unloaded textures until Start loads them
			// again.
			mContent.Unload();
		}

		public override bool UpdateFadeIn(GameTime _time)
		{
			// Example at 60 fps: on the 12th call the time is 0.2 s and progress is set to 1 while
			// false is still returned; the 13th call returns true.
			mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;

			Update(_time);

			if (mfFadeInProgress < 1f)
			{
				mfFadeInProgress = mfFadeInTime * 5;
				return false;
			}
			else
			{
				return true;
			}
		}

		public override void DrawFadeIn()
		{
			// Darkness is (1 - progress) squared: at progress 0.5 it is already 0.25, so the
			// screen lightens quickly at first.
			float fDarkness = (float)Math.Pow(1f - Math.Min(1f, mfFadeInProgress), 2);

			Draw(fDarkness);
		}

		public override bool UpdateFadeOut(GameTime _time)
		{
			Update(_time);

			if (mfFadeOutProgress < 1f)
			{
				// Unlike the fade-in, time only accumulates while progress is below 1.
				mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
				mfFadeOutProgress = mfFadeOutTime * 5;
				return false;
			}
			else
			{
				return true;
			}
		}

		public override void DrawFadeOut()
		{
			// Darkness grows as progress squared, from 0 up to full black at 1.
			float fDarkness = (float)Math.Pow(Math.Min(1f, mfFadeOutProgress), 2);

			Draw(fDarkness);
		}

		public override void Update(GameTime _time)
		{
			// The instance is paused while the window is inactive but is still updated below.
			mGameInstance.IsPaused = !mGame.IsActive;

			// Input is ignored during a state switch, so pressing Start mid-fade cannot request
			// another switch.
			if (mGame.IsActive && !mGame.GameStateMgr.IsSwitching)
			{
				// Reading .Value throws if no player in charge is set.
				if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, mGame.PlayerInCharge.Value))
				{
					mGame.GameStateMgr.SwitchState(mGame.MainMenu);
				}
			}


			mGameInstance.Update(_time);
		}

		public override void Draw()
		{
			// Zero darkness makes the overlay fully transparent.
			Draw(0f);
		}


		private void Draw(float _fFadeProgress)
		{
			
			// The overlay is drawn after the instance, so it darkens both the world and this HUD.
			mGameInstance.Draw(DrawHUD);

			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);
			Color overlayColor = Color.Black * _fFadeProgress;
			// The rectangle covers the internal resolution plus one pixel in each direction.
			mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), overlayColor);
			mGame.SpriteBatch.End();
		}


		private void DrawHUD()
		{
			mGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix);


			mGame.SpriteBatch.Draw(mControlsTex, new Vector2(0, 130), Color.White);

            // The prompt is laid out right to left. Example with a 100-wide label: 1850 - 30 puts
            // the text at 1720, and 60 more puts the Start button at 1660.
            float fXOffset = 1850f;
			float fYOffset = 890f;


			mGame.SpriteBatch.Draw(mMenuControlPanelTex, new Vector2(1200f, fYOffset - 50), Color.White);

			fXOffset -= 30;
			fXOffset -= mGame.SmallFont.MeasureString(Strings.MenuDone).X;
			mGame.DrawBlurredText(mGame.SmallFont, Strings.MenuDone, new Vector2(fXOffset, fYOffset + 10), Color.White);
			fXOffset -= 60;

			mGame.SpriteBatch.Draw(mGame.ButtonStartTex, new Vector2(fXOffset, fYOffset), Color.White);



			mGame.SpriteBatch.End();
		}
		#endregion
	}
}
