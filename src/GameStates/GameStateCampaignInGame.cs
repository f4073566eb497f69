/*
 * Runs one campaign level as a game state. Start builds the pause and options menus, creates a
 * GameInstance for the selected level or reuses the kept one, and then either starts fresh stats
 * or restores the progress saved at the last checkpoint. Update watches gamepads and window focus
 * to open the pause menu and drives menu input. When the instance ends, Update either restarts
 * this same state from the checkpoint or leaves for level select or the credits. Stop keeps the
 * instance alive only when the next state is this one, which is what lets a checkpoint restart
 * reuse it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NuclearWinter.GameFlow;
using static NuclearWinter.Resolution;
using stenciL.InGame;
using System;
using System.Collections.Generic;
using stenciL.InGame.GameObjects;

namespace stenciL.GameStates
{
  public class GameStateCampaignInGame : GameState
  {
    stenciL mGame;
    ContentManager mContent;

    /// <summary>
    /// Fade timers count seconds since the fade began, and progress is that time times three, so a
    /// fade lasts about a third of a second. They are zeroed in Start, so every restart fades in
    /// again.
    /// </summary>
    float mfFadeInTime;
    float mfFadeInProgress;
    float mfFadeOutTime;
    float mfFadeOutProgress;

    /// <summary>
    /// When not null, Start resumes from the checkpoint whose marker has this name. It is set at a
    /// fresh level start and whenever the level is lost, and cleared only by ResetLevelProgress.
    /// </summary>
    public string LastCheckPointName { get; private set; }
    public bool HasFinishedLevel;

    public GamerStatsData LevelGamerStats;
    public GamerStatsData SavedLevelGamerStats;
    /// <summary>
    /// These lists, the saved time and LevelGamerStats are captured when the level is lost and
    /// handed back to the instance in Start, so a checkpoint restart keeps pickups, destroyed
    /// enemies and elapsed time.
    /// </summary>
    List<string> mlSavedCollectedStarPickUps;
    List<string> mlSavedDestroyedEnemies;
    float mfSavedTotalElapsedTime;

    GameInstance mGameInstance;
    /// <summary>
    /// Recomputed every Update; true when any player's gamepad is unplugged, which forces the pause
    /// menu open and blocks Resume.
    /// </summary>
    bool mbActiveGamePadDisconnected;

    Texture2D mMenuFrameTex;
    Menu mMenu;
    List<MenuEntry> mlPauseMenu;
    List<MenuEntry> mlOptionsMenu;
    MenuEntry mSFXVolumeMenuEntry;
    MenuEntry mMusicVolumeMenuEntry;
    MenuEntry mVibrationMenuEntry;

    public GameStateCampaignInGame(stenciL _game)
      : base(_game)
    {
      mGame = _game;
      mContent = new ContentManager(mGame.Services, "Content");
    }

    public override void Start()
    {
      mfFadeInTime = 0;
      mfFadeInProgress = 0;
      mfFadeOutTime = 0;
      mfFadeOutProgress = 0;

      mlPauseMenu = new List<MenuEntry>();
      mlPauseMenu.Add(new MenuEntry(i18n.Strings.MenuItemResume, OnMenuItemResume));
      mlPauseMenu.Add(new MenuEntry(i18n.Strings.MenuItemOptions, OnMenuItemOptions));
      mlPauseMenu.Add(new MenuEntry(i18n.Strings.MenuItemExit, OnMenuItemExit));

      mlOptionsMenu = new List<MenuEntry>();
      // Both volume sliders run from 0 to 100 and share one callback, while vibration is a 0/1
      // slider shown as on/off. These entries have a null action, so Update never activates them
      // with A or Start; only left and right input adjusts them.
      mSFXVolumeMenuEntry = new MenuEntry(i18n.Strings.MenuItemSFXVolume, null, mGame.SaveDataHandler.SFXVolume, 0, 100, OnOptionSliderChanged);
      mSFXVolumeMenuEntry.SliderValueUnit = "%";
      mlOptionsMenu.Add(mSFXVolumeMenuEntry);
      mMusicVolumeMenuEntry = new MenuEntry(i18n.Strings.MenuItemMusicVolume, null, mGame.SaveDataHandler.MusicVolume, 0, 100, OnOptionSliderChanged);
      mMusicVolumeMenuEntry.SliderValueUnit = "%";
      mlOptionsMenu.Add(mMusicVolumeMenuEntry);
      mVibrationMenuEntry = new MenuEntry(i18n.Strings.MenuItemVibration, null, mGame.SaveDataHandler.Vibration ? 1 : 0, 0, 1, OnMenuItemVibration);
      mVibrationMenuEntry.SliderValueUnit = "on/off";
      mlOptionsMenu.Add(mVibrationMenuEntry);

      mMenuFrameTex = mContent.Load<Texture2D>("Sprites/PauseMenu/PauseMenuFrame");
      mMenu = new Menu(mGame, null);


      {
        // Only the player in charge takes part, on team 0.
        Dictionary<int, int> mapPlayerIndexTeamIndex;

        mapPlayerIndexTeamIndex = new Dictionary<int,int>();
        mapPlayerIndexTeamIndex[(int)mGame.PlayerInCharge] = 0;

        // A null instance means a fresh entry, because Stop drops the instance unless this state
        // restarts itself. Otherwise the kept instance is reset in place for a checkpoint restart.
        if (null == mGameInstance)
        {
          // The level path uses the one-based index padded to two digits, e.g. LevelIndex 0 loads
          // "Campaign/01" and LevelIndex 9 loads "Campaign/10".
          mGameInstance = new GameInstance(mGame, "Campaign/" + string.Format("{0:00}", mGame.CampaignLevelSelect.LevelIndex + 1),
            mapPlayerIndexTeamIndex, false);

          // Each player's skin is copied by player index, then the vehicle textures are refreshed
          // to use it.
          foreach (Player player in mGameInstance.Players.Values)
          {
            player.SkinIndex = mGame.PlayerSkinIndices[(int)player.PlayerIndex];
            player.Vehicle.UpdatePlayerSkinTexs();
          }
        }
        else
        {
          mGameInstance.SetupLevelInstance();
        }

        // On a checkpoint restart, the saved elapsed time is restored and the checkpoint whose
        // marker name matches is activated; if none matches, no checkpoint is set here. Star and
        // enemy counts are rolled back to their saved values, and the saved stats object and
        // pickup lists go back into the instance.
        if (null != LastCheckPointName)
        {
          mGameInstance.TotalElapsedTime = mfSavedTotalElapsedTime;
          foreach (CheckPoint cp in mGameInstance.CheckPoints)
          {
            if (cp.Marker.Name == LastCheckPointName)
            {
              mGameInstance.SetActiveCheckPoint(cp, null);
              break;
            }
          }

          LevelGamerStats.StarsPickedUpCount = LevelGamerStats.SavedPointsPickedUpCount;
          LevelGamerStats.DestroyedEnemiesCount = LevelGamerStats.SavedDestroyedEnemiesCount;
          mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)mGame.PlayerInCharge] = LevelGamerStats;
          mGameInstance.SavedCollectedStarPickUps = mlSavedCollectedStarPickUps;
          mGameInstance.SavedDestroyedEnemies = mlSavedDestroyedEnemies;
        }
        else
        {
          // On a fresh start, the instance's stats object for the player in charge is adopted and
          // the level totals are recorded. The starting checkpoint becomes the resume point, so
          // later restarts take the restore branch.
          LevelGamerStats = mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)mGame.PlayerInCharge];

          LevelGamerStats.Attempts = 0;
          LevelGamerStats.TotalEnemies = mGameInstance.TotalEnemies;
          LevelGamerStats.TotalStarPickUps = mGameInstance.TotalStarPickUps;
          LastCheckPointName = mGameInstance.ActiveCheckPoint.Marker.Name;
          mlSavedCollectedStarPickUps = null;
          mlSavedDestroyedEnemies = null;
        }
      }

      // On both paths the crusher bar is placed at the active checkpoint, using its Y when the bar
      // is vertical and its X otherwise.
      mGameInstance.SetupGameMode(null, null);
      if (null != mGameInstance.CrusherBar)
      {
        if (mGameInstance.CrusherBar.IsVertical)
        {
          mGameInstance.CrusherBar.SetScroll(mGameInstance.ActiveCheckPoint.Position.Y);
        }
        else
        {
          mGameInstance.CrusherBar.SetScroll(mGameInstance.ActiveCheckPoint.Position.X);
        }
      }
      mGameInstance.Start();

      mGame.PlayMusic(mGame.CampaignSong);

      // Resetting elapsed time keeps the time spent loading from counting as one long first frame.
      mGame.ResetElapsedTime();
    }

    /// <summary>
    /// Clears all saved progress. A null LastCheckPointName is what makes the next Start take the
    /// fresh-level branch.
    /// </summary>
    public void ResetLevelProgress()
    {
      LastCheckPointName = null;
      LevelGamerStats = null;
      HasFinishedLevel = false;
      mlSavedCollectedStarPickUps = null;
      mlSavedDestroyedEnemies = null;
    }

    public override void Stop()
    {
      // A next state equal to this one is a checkpoint restart: the instance is stopped but kept
      // for Start to reuse. Any other next state stops the instance fully, drops it and unloads
      // this state's content.
      if (mGame.GameStateMgr.NextState != this)
      {
        mGameInstance.Stop(true);

        mGameInstance = null;
        mContent.Unload();
      }
      else
      {
        mGameInstance.Stop(false);
      }
    }

    private void OnMenuItemResume(Menu _menu)
    {
      // While a pad is unplugged, Resume does nothing, so play cannot continue without the
      // controller.
      if (!mbActiveGamePadDisconnected)
      {
        _menu.Stack.Pop();
      }
    }

    private void OnMenuItemOptions(Menu _menu)
    {
      _menu.Stack.Push(mlOptionsMenu);
      _menu.EntryIndex = 0;
    }

    private void OnOptionSliderChanged(Menu _menu)
    {
      // Both sliders route here, so both volumes are written every time. Values are scaled to 0..1
      // for the players, e.g. 75 gives 0.75.
      mGame.SaveDataHandler.SFXVolume = mSFXVolumeMenuEntry.SliderValue;
      mGame.SaveDataHandler.MusicVolume = mMusicVolumeMenuEntry.SliderValue;

      SoundEffect.MasterVolume = mGame.SaveDataHandler.SFXVolume / 100f;
      MediaPlayer.Volume = mGame.SaveDataHandler.MusicVolume / 100f;
    }

    private void OnMenuItemVibration(Menu _menu)
    {
      mGame.SaveDataHandler.Vibration = 0 != mVibrationMenuEntry.SliderValue;
    }

    private void OnMenuItemExit(Menu _menu)
    {
      mGame.GameStateMgr.SwitchState(mGame.CampaignLevelSelect);
    }

    public override bool UpdateFadeIn(GameTime _time)
    {
      // Returns false while progress is at most 1, and the level keeps updating meanwhile. At 60
      // frames per second the time passes 0.34 s after about 21 frames, progress passes 1, and the
      // next call returns true.
      mfFadeInTime += (float)_time.ElapsedGameTime.TotalSeconds;
      if (mfFadeInProgress <= 1)
      {
        mfFadeInProgress = mfFadeInTime * 3;
        Update(_time);

        return false;
      }

      return true;
    }

    public override void DrawFadeIn()
    {
      Draw();

      mGame.SpriteBatch.Begin();
      {
        Color fadeColor;

        // Overlay opacity falls from 1 to 0 as progress rises, revealing the level. The rectangle
        // reaches one pixel past the internal resolution on each axis.
        fadeColor = Color.Black * (1 - mfFadeInProgress);
        mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), fadeColor);
      }
      mGame.SpriteBatch.End();
    }

    public override bool UpdateFadeOut(GameTime _time)
    {
      mfFadeOutTime += (float)_time.ElapsedGameTime.TotalSeconds;
      if (mfFadeOutProgress <= 1)
      {
        mfFadeOutProgress = mfFadeOutTime * 3;
        Update(_time);

        return false;
      }

      return true;
    }

    public override void DrawFadeOut()
    {
      Draw();

      mGame.SpriteBatch.Begin();
      {
        Color fadeColor;

        // Opacity rises with progress, the reverse of the fade-in.
        fadeColor = Color.Black * mfFadeOutProgress;
        mGame.SpriteBatch.Draw(mGame.WhitePixelTex, new Rectangle(0, 0, InternalMode.Width + 1, InternalMode.Height + 1), fadeColor);
      }
      mGame.SpriteBatch.End();
    }

    public override void Update(GameTime _time)
    {
      PlayerIndex playerIndex;
      float fElapsedTime;

      fElapsedTime = (float)_time.ElapsedGameTime.TotalSeconds;

      // Reset each frame, then set again if any player's pad reports disconnected.
      mbActiveGamePadDisconnected = false;
      foreach (Player player in mGameInstance.Players.Values)
      {
        if (false == mGame.GamePadMgr.GamePadStates[(int)player.PlayerIndex].IsConnected)
        {
          mbActiveGamePadDisconnected = true;
        }
      }

      // The game is paused exactly when a menu is on the stack. The instance still gets its Update
      // call at the end and uses this flag.
      mGameInstance.IsPaused = mMenu.Stack.Count > 0;

      if (!mGame.GameStateMgr.IsSwitching)
      {
        if (!mGameInstance.IsPaused)
        {
          // Losing a pad or window focus opens the pause menu even after the mode is completed.
          // The Start button pauses only while the mode is still running.
          if (mbActiveGamePadDisconnected || !mGame.IsActive)
          {
            mGame.MenuValidateSFX.Play();
            mMenu.Stack.Push(mlPauseMenu);
          }
          else if (!mGameInstance.GameMode.IsCompleted())
          {
            if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, null, out playerIndex))
            {
              mGame.MenuValidateSFX.Play();
              mMenu.Stack.Push(mlPauseMenu);
            }
          }
        }
        else if (mGame.IsActive)
        {
          mMenu.Update(fElapsedTime);
          if (mMenu.Stack.Count > 0)
          {
            // An entry without an action, such as a slider, ignores A and Start.
            if ((mGame.GamePadMgr.WasButtonJustPressed(Buttons.A, null, out playerIndex) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Start, null, out playerIndex))
              && null != mMenu.Stack.Peek()[mMenu.EntryIndex].Action)
            {
              mMenu.ActivateEntry();
            }
            else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.B, null, out playerIndex) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.Back, null, out playerIndex))
            {
              // Closing the last menu is refused while a pad is unplugged, which keeps the game
              // paused. Leaving the options menu saves the settings first.
              if (mMenu.Stack.Count > 1 || false == mbActiveGamePadDisconnected)
              {
                if (ReferenceEquals(mMenu.Stack.Peek(), mlOptionsMenu))
                {
                  mGame.SaveDataHandler.SaveGameSettings();
                }
                mMenu.PopMenu();
              }
            }
            else if (mMenu.CanInteract)
            {
              if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickDown, null, out playerIndex) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadDown, null, out playerIndex))
              {
                mMenu.MoveDown();
              }
              else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickUp, null, out playerIndex) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadUp, null, out playerIndex))
              {
                mMenu.MoveUp();
              }
              else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickLeft, null, out playerIndex) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadLeft, null, out playerIndex))
              {
                mMenu.MoveLeft();
              }
              else if (mGame.GamePadMgr.WasButtonJustPressed(Buttons.LeftThumbstickRight, null, out playerIndex) || mGame.GamePadMgr.WasButtonJustPressed(Buttons.DPadRight, null, out playerIndex))
              {
                mMenu.MoveRight();
              }
            }
          }
        }
      }

      // A lost level (IsOver) saves the checkpoint, pickups and time, then switches to this same
      // state, which Stop and Start treat as a restart. Any other end counts as finished and goes
      // to level select, passing through the credits from the tenth level on (index 9 or more).
      if (mGame.IsActive && mGameInstance.HasEnded && !mGame.GameStateMgr.IsSwitching)
      {
        if (mGameInstance.GameMode.IsOver())
        {
          LastCheckPointName = mGameInstance.ActiveCheckPoint.Marker.Name;
          mlSavedCollectedStarPickUps = mGameInstance.SavedCollectedStarPickUps;
          mlSavedDestroyedEnemies = mGameInstance.SavedDestroyedEnemies;
          mfSavedTotalElapsedTime = mGameInstance.TotalElapsedTime;
          mGame.GameStateMgr.SwitchState(mGame.CampaignInGame);
        }
        else//finished
        {
          if (mGame.CampaignLevelSelect.LevelIndex >= 9)
          {
            HasFinishedLevel = true;
            mGame.Credits.NextGameState = mGame.CampaignLevelSelect;
            mGame.GameStateMgr.SwitchState(mGame.Credits);
          }
          else
          {
            HasFinishedLevel = true;
            mGame.GameStateMgr.SwitchState(mGame.CampaignLevelSelect);
          }
        }
      }

      // The instance is updated every frame, including while paused and during fades.
      mGameInstance.Update(_time);
    }

    public override void Draw()
    {
      mGameInstance.Draw();

      if (mMenu.Stack.Count > 0)
      {
        mGame.SpriteBatch.Begin(SpriteSortMode.Deferred,
          BlendState.AlphaBlend, null, null, null, null,
          mGame.SpriteMatrix);

        {
          Vector2 vMenuTopLeft;

          // The frame is centered on the internal resolution, and entries are drawn 50,150 inside
          // it in the player's skin color. The title is centered horizontally 75 below the frame
          // top and becomes a disconnect warning while a pad is unplugged.
          vMenuTopLeft = new Vector2(InternalMode.Width / 2f - mMenuFrameTex.Width / 2f, InternalMode.Height / 2f - mMenuFrameTex.Height / 2f);
          mGame.SpriteBatch.Draw(mMenuFrameTex, vMenuTopLeft, Color.White);
          mMenu.Draw(vMenuTopLeft + new Vector2(50, 150), Player.PlayerSkinColors[mGame.PlayerSkinIndices[(int)mGame.PlayerInCharge]]);
          string sPaused;
          sPaused = (mbActiveGamePadDisconnected) ? i18n.Strings.GamePadDisconnected : i18n.Strings.GamePaused;

          mGame.DrawBlurredText(mGame.BigFont, sPaused, new Vector2(InternalMode.Width / 2f - mGame.BigFont.MeasureString(sPaused).X / 2f, vMenuTopLeft.Y + 75), Color.White);
        }

        mGame.SpriteBatch.End();
      }
    }
  }
}
