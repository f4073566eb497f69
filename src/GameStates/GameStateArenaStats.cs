/*
 * Shows a per-player statistics screen on top of a live playground game instance. It has two
 * modes: the results of the last arena match, with a winning-team banner and confetti, or each
 * signed-in gamer's saved lifetime stats. Start builds one scrollable stat panel per player slot
 * and disables every vehicle. Update animates the banner, handles ready, unready and scroll input,
 * and switches state once every slot is ready. Drawing runs through the game instance, which calls
 * DrawStats back, then lays a black overlay whose alpha drives the fades. Sign-in and sign-out
 * events, subscribed in Start and removed in Stop, rebuild a slot's lifetime stats.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NuclearWinter;
using NuclearWinter.Animation;
using NuclearWinter.GameFlow;
using stenciL.i18n;
using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.InGame.GameObjects;
using stenciL.InGame.HUD;
using stenciL.InGame.Particles;
using Color = Microsoft.Xna.Framework.Color;
using Math = System.Math;


namespace stenciL.GameStates
{
    public class GameStateArenaStats : GameState
    {
        public Dictionary<int, int> PlayerTeams;                                    // Used for arena battles, ending
        /// <summary>
        /// True shows the last arena match (team banner, confetti, per-match stats). False shows
        /// lifetime stats from mGame.GamerStats and lets the player in charge skip with Start. It
        /// must be set before Start, which reads it to choose what to build.
        /// </summary>
        public bool DisplayLastMatchStats = false;                                  // When arena battle, display last match stats
        
        private stenciL mGame;
        private ContentManager mContent;

        /// <summary>
        /// The fade fields are reset in Start. Each progress value is its elapsed time times 5, so
        /// a fade finishes after about 0.2 seconds.
        /// </summary>
        private float mfFadeInTime;
        private float mfFadeInProgress;
        private float mfFadeOutTime;
        private float mfFadeOutProgress;

        /// <summary>
        /// Delegates are created once in the constructor so Stop can unsubscribe the very instances
        /// Start subscribed.
        /// </summary>
        private readonly EventHandler<SignedInEventArgs> mGamerSignedInHandler;
        private readonly EventHandler<SignedOutEventArgs> mGamerSignedOutHandler;

        private Texture2D mRightArrowTex;

        private Timeline mTimeline;
        private AnimatedValue mTeamPanelAnim;
        private Texture2D mTeamPanelTex;
        private AnimatedValue mTeamSymbolAnim;
        private AnimatedValue mTeamSymbolFadeAnim;
        private Texture2D mTeamSymbolTex;
        private string mstrTeamWins;
        private string mstrWinningTeamMembers;
        private string mstrTournamentRound;

        private Texture2D mPlayerStatsPanelTex;
        private Texture2D mPlayerPanelHeaderTex;
        /// <summary>
        /// One entry per player slot, each a list of stat sections whose rows are label/value
        /// pairs. A null entry means the slot has no player or no saved stats, and DrawStats then
        /// shows the "no stats" text.
        /// </summary>
        private List<List<KeyValuePair<string, string>>>[] maPlayerStatPanels;
        /// <summary>
        /// Current scroll offset per slot in internal pixels, kept between 0 and the matching
        /// mafStatMaxScrolling entry.
        /// </summary>
        private float[] mafStatScrolling;
        private float[] mafStatMaxScrolling;
        /// <summary>
        /// A slot with no player starts ready. When every entry is true, Update leaves the screen.
        /// </summary>
        private bool[] mabReadyPlayers;
        private AnimatedValue mControlPanelAnim;

        private Texture2D mConfettiTex;
        private PopBehavior mConfettiBehavior;
        /// <summary>
        /// Four emitters spaced evenly across the screen width. They are created in both modes, but
        /// the timeline that fills them exists only in last-match mode.
        /// </summary>
        private Emitter[] maConfettiEmitters;

        private GameInstance mGameInstance;

        public GameStateArenaStats( stenciL _game ) : base( _game )
        {
            mGame = _game;

            // A private ContentManager, so Stop can unload every texture this screen loaded
            // without touching shared content.
            mContent = new ContentManager( mGame.Services );
            mContent.RootDirectory = "Content";

            mGamerSignedInHandler = GamerSignedIn;
            mGamerSignedOutHandler = GamerSignedOut;
        }

        public override void Start()
        {
            mfFadeInTime = 0f;
            mfFadeInProgress = 0f;
            mfFadeOutTime = 0f;
            mfFadeOutProgress = 0f;

            // Player teams are passed only in last-match mode; otherwise the playground is built
            // without them.
            mGameInstance = new GameInstance( mGame, "StatsPlayground", DisplayLastMatchStats ? mGame.PlayerSetup.PlayerTeams : null, true );
            mGameInstance.GameMode = new PlaygroundMode( mGameInstance );
            mGameInstance.DisplayFullHUD = false;

            if ( DisplayLastMatchStats )
            {
                foreach ( Player player in mGameInstance.Players.Values )
                {
                    // Last-match mode keeps the skins players chose. Lifetime mode gives each slot
                    // the skin matching its player index.
                    player.SkinIndex = mGame.PlayerSkinIndices[ ( int )player.PlayerIndex ];
                    player.Vehicle.UpdatePlayerSkinTexs();
                }
            }
            else
            {
                foreach ( Player player in mGameInstance.Players.Values )
                {
                    player.SkinIndex = ( int )player.PlayerIndex;
                    player.Vehicle.UpdatePlayerSkinTexs();
                }
            }

            // Skins are set before Start so vehicles begin with the right textures. Players are
            // disabled right after, so no one drives until they press A.
            mGameInstance.Start();

            foreach ( Player player in mGameInstance.Players.Values )
            {
                player.IsDisabled = true;
            }

            mPlayerStatsPanelTex = mContent.Load<Texture2D>( "Sprites/Menu/PlayerStatsPanel" );
            mPlayerPanelHeaderTex = mContent.Load<Texture2D>( "Sprites/Menu/PanelHeader" );
            // Arrays are sized by MaxPlayers and indexed by slot number, which Update also takes
            // directly from the gamepad's PlayerIndex.
            maPlayerStatPanels = new List<List<KeyValuePair<string, string>>>[ stenciL.MaxPlayers ];
            mabReadyPlayers = new bool[stenciL.MaxPlayers];
            mafStatScrolling = new float[stenciL.MaxPlayers];
            mafStatMaxScrolling = new float[stenciL.MaxPlayers];

            if ( DisplayLastMatchStats )
            {
                // Reads the winner from the arena game that just ended. Its GameMode must still
                // hold the final teams when this screen starts.
                int iWinnignTeam = mGame.ArenaInGame.GameMode.GetWinningTeam().TeamIndex;
                StringBuilder strbWinningTeamMembers = new StringBuilder();
                for ( int iPlayer = 0; iPlayer < stenciL.MaxPlayers; ++iPlayer )
                {
                    if ( mGameInstance.Players.ContainsKey( iPlayer ) )
                    {
                        Player player = mGameInstance.Players[ iPlayer ];
                        if ( player.PlayerTeam == iWinnignTeam )
                        {
                            // Joins names with ", " only between entries. For example, winners
                            // named A and B give "A, B".
                            if ( strbWinningTeamMembers.Length != 0 )
                            {
                                strbWinningTeamMembers.Append( ", " );
                            }
                            strbWinningTeamMembers.Append( player.PlayerName );
                        }

                        maPlayerStatPanels[ iPlayer ] = new List<List<KeyValuePair<string, string>>>();
                        // Every present player gets the general match list first. The
                        // mode-specific list follows for GameModeIndex 0, 1 or 2; any other index
                        // adds nothing.
                        maPlayerStatPanels[ iPlayer ].Add( mGame.ArenaInGame.MatchGamerStats.MatchGamerStatsData[ iPlayer ].CreateMatchGeneralStatsList() );

                        switch ( mGame.GameModeSelect.GameModeIndex )
                        {
                            case 0:
                                maPlayerStatPanels[ iPlayer ].Add( SmashballMode.CreateStatsList( mGame.ArenaInGame.MatchGamerStats.MatchGamerStatsData[ iPlayer ] ) );
                                break;

                            case 1:
                                maPlayerStatPanels[ iPlayer ].Add( DeathmatchMode.CreateStatsList( mGame.ArenaInGame.MatchGamerStats.MatchGamerStatsData[ iPlayer ] ) );
                                break;

                            case 2:
                                maPlayerStatPanels[ iPlayer ].Add( SpotArenaMode.CreateStatsList( mGame.ArenaInGame.MatchGamerStats.MatchGamerStatsData[ iPlayer ] ) );
                                break;
                        }

                        mabReadyPlayers[ iPlayer ] = false;

                        float fStatMaxScroll = 0f;
                        foreach ( List<KeyValuePair<string, string>> statPanels in maPlayerStatPanels[ iPlayer ] )
                        {
                            // Each stat row is 40 pixels tall. The panel's visible window is 370
                            // pixels, so only the excess can be scrolled.
                            fStatMaxScroll += statPanels.Count * 40f;
                        }

                        // Example: lists of 6 and 8 rows give 14 * 40 = 560, so the maximum scroll
                        // is 560 - 370 = 190. Content shorter than 370 gives 0, meaning no
                        // scrolling.
                        mafStatMaxScrolling[ iPlayer ] = Math.Max( 0f, fStatMaxScroll - 370f );
                    }
                    else
                    {
                        mabReadyPlayers[ iPlayer ] = true;
                    }
                }

                mstrWinningTeamMembers = strbWinningTeamMembers.ToString();

                mTeamPanelTex = mContent.Load<Texture2D>( "Sprites/Menu/TeamPanel" );

                // Team indices are zero-based while the asset names and the displayed team number
                // start at 1.
                mTeamSymbolTex = mContent.Load<Texture2D>( "Sprites/Menu/BigSymbolTeam" + ( iWinnignTeam + 1 ) );
                mstrTeamWins = string.Format( Strings.TeamWins, ( iWinnignTeam + 1 ).ToString() );

                // The banner's Y runs from minus its own height (just above the top edge) down to
                // 0, so it slides into view.
                mTeamPanelAnim = new SmoothValue( -mTeamPanelTex.Height, 0, 0.5f, 1 );

                // The winning-team symbol scales from 2 down to 1 while its alpha rises from 0 to
                // 1.
                mTeamSymbolAnim = new SmoothValue( 2f, 1f, 0.5f, 1.3f );
                mTeamSymbolFadeAnim = new SmoothValue( 0f, 1f, 0.5f, 1.3f );

                mTimeline = new Timeline();

                // Confetti bursts fire at set times from chosen bottom emitters, ending at 2
                // seconds with a shower from all four emitters above the screen.
                mTimeline.AddEvent( new TimelineEvent( 0.5f, () => SpawnConfettis( 0, 40 ) ) );
                mTimeline.AddEvent( new TimelineEvent( 0.8f, () => SpawnConfettis( 2, 30 ) ) );
                mTimeline.AddEvent( new TimelineEvent( 1.1f, () => SpawnConfettis( 1, 50 ) ) );
                mTimeline.AddEvent( new TimelineEvent( 1.2f, () => SpawnConfettis( 2, 40 ) ) );
                mTimeline.AddEvent( new TimelineEvent( 1.4f, () => SpawnConfettis( 3, 20 ) ) );
                mTimeline.AddEvent( new TimelineEvent( 1.5f, () => SpawnConfettis( 0, 20 ) ) );
                mTimeline.AddEvent( new TimelineEvent( 2f, () => SpawnAllConfettis() ) );
            }
            else
            {
                for ( int iPlayer = 0; iPlayer < stenciL.MaxPlayers; ++iPlayer )
                {
                    if ( mGameInstance.Players.ContainsKey( iPlayer ) )
                    {
                        mabReadyPlayers[ iPlayer ] = false;

                        Player player = mGameInstance.Players[ iPlayer ];

                        string strPlayerName = player.PlayerName;

                        // Stats are looked up by player name. Without a saved entry the slot's
                        // panel stays null and it still waits for a ready press.
                        if ( mGame.GamerStats.GamerStatsData.ContainsKey( player.PlayerName ) )
                        {
                            maPlayerStatPanels[ iPlayer ] = new List<List<KeyValuePair<string, string>>>
                            {
                                mGame.GamerStats.GamerStatsData[ strPlayerName ].CreateHallOfFameStatsList(),
                                DeathmatchMode.CreateStatsList( mGame.GamerStats.GamerStatsData[ strPlayerName ] ),
                                SmashballMode.CreateStatsList( mGame.GamerStats.GamerStatsData[ strPlayerName ] ),
                                SpotArenaMode.CreateStatsList( mGame.GamerStats.GamerStatsData[ strPlayerName ] )
                            };

                            float fStatMaxScroll = 0f;
                            foreach ( List<KeyValuePair<string, string>> statPanels in maPlayerStatPanels[ iPlayer ] )
                            {
                                fStatMaxScroll += statPanels.Count * 40f;
                            }

                            mafStatMaxScrolling[ iPlayer ] = Math.Max( 0f, fStatMaxScroll - 370f );
                        }
                    }
                    else
                    {
                        mabReadyPlayers[ iPlayer ] = true;
                    }
                }
            }

            // Subscribed only after the panel arrays exist, because the handlers write into them.
            SignedInGamer.SignedIn += mGamerSignedInHandler;
            SignedInGamer.SignedOut += mGamerSignedOutHandler;

            mControlPanelAnim = new SmoothValue( 0f, 1f, 0.5f, 2.5f );

            // Stays empty outside a tournament, so the banner line drawn from it shows nothing.
            mstrTournamentRound = "";
            if ( mGame.IsInTournament )
            {
                // The round index is zero-based, so the first round reads as 1 of
                // TournamentRoundMax.
                mstrTournamentRound = string.Format( Strings.TournamentRound, mGame.TournamentRoundIndex + 1, mGame.TournamentRoundMax );
            }

            mRightArrowTex = mContent.Load<Texture2D>( "Sprites/Menu/RightArrow" );

            mConfettiTex = mContent.Load<Texture2D>( "Sprites/Menu/Confetti" );
            // All four emitters share this one behaviour and the confetti texture.
            mConfettiBehavior = new PopBehavior( 5000f );
            maConfettiEmitters = new Emitter[ 4 ];
            for ( int iEmitter = 0; iEmitter < maConfettiEmitters.Length; ++iEmitter )
            {
                maConfettiEmitters[ iEmitter ] = new Emitter( mConfettiBehavior, mGameInstance, mConfettiTex, 100 );
            }

            // Saves game data while entering this screen, then restarts the menu song.
            mGame.SaveDataHandler.SaveGameData();

            mGame.PlayMusic( mGame.MenuSong );
            // Resets elapsed time after the loading and saving above, so the work does not become
            // one long first frame.
            mGame.ResetElapsedTime();
        }

        public void SpawnConfettis( int _iEmitter, int _iParticles )
        {
            // X is the centre of the emitter's quarter of the screen: for a width of 1920 and
            // emitter 2, 1920 * 2.5 / 4 = 1200. Y sits six sevenths of the way down.
            maConfettiEmitters[ _iEmitter ].SpawnParticles(
                new Vector2( Resolution.InternalMode.Width * ( _iEmitter + 0.5f ) / maConfettiEmitters.Length, Resolution.InternalMode.Height * 6 / 7f ),
                _iParticles );
        }

        public void SpawnAllConfettis()
        {
            for ( int iEmitter = 0; iEmitter < maConfettiEmitters.Length; ++iEmitter )
            {
                // Each emitter releases 40 particles from 20 pixels above the top edge, at the
                // same column centres as SpawnConfettis.
                maConfettiEmitters[ iEmitter ].SpawnParticles(
                    new Vector2( Resolution.InternalMode.Width * ( iEmitter + 0.5f ) / maConfettiEmitters.Length, -20f ),
                    40 );
            }
        }

        public override void Stop()
        {
            // Clears vibration on all four gamepads, whichever of them were used.
            GamePad.SetVibration( PlayerIndex.One, 0, 0 );
            GamePad.SetVibration( PlayerIndex.Two, 0, 0 );
            GamePad.SetVibration( PlayerIndex.Three, 0, 0 );
            GamePad.SetVibration( PlayerIndex.Four, 0, 0 );

            // Handlers are removed before mGameInstance is set to null, because UpdateGamerStats
            // dereferences it.
            SignedInGamer.SignedIn -= mGamerSignedInHandler;
            SignedInGamer.SignedOut -= mGamerSignedOutHandler;

            mGameInstance.Stop();
            mGameInstance = null;

            // Unloads every texture loaded in Start. Drawing after Stop would use released
            // textures.
            mContent.Unload();
        }

        // Updates Gamer state when signed in / out
        private void GamerSignedIn( object _sender, SignedInEventArgs _e )
        {
            UpdateGamerStats( _e.Gamer.PlayerIndex );
        }
        private void GamerSignedOut( object _sender, SignedOutEventArgs _e )
        {
            UpdateGamerStats( _e.Gamer.PlayerIndex );
        }
        /// <summary>
        /// Only acts in lifetime mode and for a pad index that has a player. It rebuilds that
        /// slot's panel from the current saved stats, or sets it to null when there are none.
        /// Scroll goes back to 0 so an old offset cannot exceed the new content.
        /// </summary>
        private void UpdateGamerStats( PlayerIndex _playerIndex )
        {
            if ( !DisplayLastMatchStats && mGameInstance.Players.ContainsKey( ( int )_playerIndex ) )
            {
                int iPlayer = ( int )_playerIndex;
                string strPlayerName = mGameInstance.Players[ iPlayer ].PlayerName;

                if ( mGame.GamerStats.GamerStatsData.ContainsKey( strPlayerName ) )
                {
                    maPlayerStatPanels[ iPlayer ] = new List<List<KeyValuePair<string, string>>>
                    {
                        mGame.GamerStats.GamerStatsData[ strPlayerName ].CreateHallOfFameStatsList(),
                        DeathmatchMode.CreateStatsList( mGame.GamerStats.GamerStatsData[ strPlayerName ] ),
                        SmashballMode.CreateStatsList( mGame.GamerStats.GamerStatsData[ strPlayerName ] ),
                        SpotArenaMode.CreateStatsList( mGame.GamerStats.GamerStatsData[ strPlayerName ] )
                    };

                    float fStatMaxScroll = 0f;
                    foreach ( List<KeyValuePair<string, string>> statPanels in maPlayerStatPanels[ iPlayer ] )
                    {
                        fStatMaxScroll += statPanels.Count * 40f;
                    }

                    mafStatMaxScrolling[ iPlayer ] = Math.Max( 0f, fStatMaxScroll - 370f );
                }
                else
                {
                    maPlayerStatPanels[ iPlayer ] = null;
                }
                mafStatScrolling[ iPlayer ] = 0f;
            }
        }

        public override bool UpdateFadeIn( GameTime _time )
        {
            // Time is accumulated before the check, so progress always reflects this frame.
            mfFadeInTime += ( float )_time.ElapsedGameTime.TotalSeconds;

            // We need to Update the gameinstance for fade-in, but the result can be ignored.
            Update( _time );

            if ( mfFadeInProgress < 1 )
            {
                // Progress is set after the comparison, so true is returned one frame after
                // progress reaches 1. At 60 fps that is roughly 12 frames of fade, plus one.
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
            // Squared inverse progress gives the overlay alpha: progress 0.5 gives (1 - 0.5)^2 =
            // 0.25 black, and 1 or more gives a clear screen.
            float fFadeAmount = ( float )Math.Pow( 1f - Math.Min( 1f, mfFadeInProgress ), 2 );

            Draw( fFadeAmount );
        }

        public override bool UpdateFadeOut( GameTime _time )
        {
            // The game and the screen's input keep updating during the fade-out, which is why
            // Update guards its state switch with IsSwitching.
            Update( _time );

            if ( mfFadeOutProgress < 1 )
            {
                mfFadeOutTime += ( float )_time.ElapsedGameTime.TotalSeconds;
                mfFadeOutProgress = mfFadeOutTime * 5;

                return false;
            }

            return true;
        }
        public override void DrawFadeOut()
        {
            // Squared progress: 0.5 gives 0.25 black, and 1 or more gives fully black.
            float fFadeAmount = ( float )Math.Pow( Math.Min( 1, mfFadeOutProgress ), 2 );

            Draw( fFadeAmount );
        }

        public override void Update( GameTime _time )
        {
            float fElapsedSeconds = ( float )_time.ElapsedGameTime.TotalSeconds;

            // The playground is paused while the window is inactive, but mGameInstance.Update
            // below still runs every frame.
            mGameInstance.IsPaused = !mGame.IsActive;

            if ( mGame.IsActive )
            {
                if ( DisplayLastMatchStats )
                {
                    mTimeline.Update( fElapsedSeconds );
                    mTeamPanelAnim.Update( fElapsedSeconds );
                    mTeamSymbolAnim.Update( fElapsedSeconds );
                    mTeamSymbolFadeAnim.Update( fElapsedSeconds );

                    foreach ( Emitter emitter in maConfettiEmitters )
                    {
                        emitter.Update( fElapsedSeconds );
                    }
                }

                mControlPanelAnim.Update( fElapsedSeconds );

                // Computed before this frame's input, so the switch happens on the frame after the
                // last slot becomes ready.
                bool bGoToMenu = !mabReadyPlayers.Any( _bPlayerReady => !_bPlayerReady );

                PlayerIndex playerIndex = PlayerIndex.One;

                // A from any pad marks that pad's slot ready and, if it has a player, enables the
                // vehicle so the player can drive while waiting.
                if ( mGame.GamePadMgr.WasButtonJustPressed( Buttons.A, null, out playerIndex ) )
                {
                    mabReadyPlayers[ ( int )playerIndex ] = true;

                    if ( mGameInstance.Players.ContainsKey( ( int )playerIndex ) && mGameInstance.Players[ ( int )playerIndex ] != null )
                    {
                        mGameInstance.Players[ ( int )playerIndex ].IsDisabled = false;
                    }
                }

                // Start is only honoured in lifetime mode and only from the player in charge. It
                // marks every slot ready at once.
                bool bStart = !DisplayLastMatchStats && mGame.GamePadMgr.WasButtonJustPressed( Buttons.Start, mGame.PlayerInCharge.Value );
                for ( int iPlayer = 0; iPlayer < stenciL.MaxPlayers; ++iPlayer )
                {
                    if ( bStart )
                    {
                        mabReadyPlayers[ iPlayer ] = true;
                    }
                }

                // B is checked first. If it was pressed, Back is not tested and playerIndex comes
                // from the B press.
                if ( mGame.GamePadMgr.WasButtonJustPressed( Buttons.B, null, out playerIndex ) ||
                     mGame.GamePadMgr.WasButtonJustPressed( Buttons.Back, null, out playerIndex ) )
                {
                    if ( mGameInstance.Players.ContainsKey( ( int )playerIndex ) && mGameInstance.Players[ ( int )playerIndex ] != null )
                    {
                        // Unready undoes A: the slot's stats panel returns, and its vehicle is
                        // blown up as a suicide and disabled again.
                        mabReadyPlayers[ ( int )playerIndex ] = false;
                        mGameInstance.Players[ ( int )playerIndex ].Vehicle.Explode( ExplodeReason.Suicide );
                        mGameInstance.Players[ ( int )playerIndex ].IsDisabled = true;
                    }
                }

                // IsSwitching stops a second switch request while a transition is already running.
                if ( bGoToMenu && !mGame.GameStateMgr.IsSwitching )
                {
                    if ( mGame.IsInTournament )
                    {
                        // In a tournament the next round is set up first. This screen only
                        // switches, to the podium, once the round index reaches the maximum.
                        mGame.SetupNextTournamentRound();

                        if ( mGame.TournamentRoundIndex == mGame.TournamentRoundMax )
                        {
                            mGame.GameStateMgr.SwitchState( mGame.TournamentPodium );
                        }
                    }
                    else if ( DisplayLastMatchStats )
                    {
                        mGame.GameStateMgr.SwitchState( mGame.ArenaSelect );
                    }
                    else
                    {
                        mGame.GameStateMgr.SwitchState( mGame.MainMenu );
                    }
                }

                for ( int iPlayer = 0; iPlayer < stenciL.MaxPlayers; ++iPlayer )
                {
                    // Scrolling only applies to slots that have stats and are not ready, since
                    // ready slots show the waiting text instead.
                    if ( maPlayerStatPanels[ iPlayer ] != null && !mabReadyPlayers[ iPlayer ] )
                    {
                        // These read held state, not presses, so scrolling continues while the
                        // stick or D-pad is held.
                        bool bUpPressed = mGame.GamePadMgr.GamePadStates[ iPlayer ].IsButtonDown( Buttons.DPadUp ) || mGame.GamePadMgr.GamePadStates[ iPlayer ].IsButtonDown( Buttons.LeftThumbstickUp );
                        bool bDownPressed = mGame.GamePadMgr.GamePadStates[ iPlayer ].IsButtonDown( Buttons.DPadDown ) || mGame.GamePadMgr.GamePadStates[ iPlayer ].IsButtonDown( Buttons.LeftThumbstickDown );

                        if ( bUpPressed )
                        {
                            // 500 pixels per second. At 60 fps that is about 8.3 pixels per frame,
                            // clamped between 0 and the slot's maximum.
                            mafStatScrolling[ iPlayer ] = Math.Max( mafStatScrolling[ iPlayer ] - fElapsedSeconds * 500f, 0 );
                        }
                        if ( bDownPressed )
                        {
                            mafStatScrolling[ iPlayer ] = Math.Min( mafStatScrolling[ iPlayer ] + fElapsedSeconds * 500f, mafStatMaxScrolling[ iPlayer ] );
                        }
                    }
                }
            }

            // Update level instances
            mGameInstance.Update( _time );
        }
        public override void Draw()
        {
            // A normal frame uses fade 0, so the overlay is fully transparent.
            Draw( 0 );
        }
        private void Draw( float _fFadeProgress )
        {
            // The game instance draws the level and calls DrawStats during its own drawing. The
            // fade overlay is drawn afterwards, on top of everything.
            mGameInstance.Draw( DrawStats );

            mGame.SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix );

            Color vFadeColor = Color.Black * _fFadeProgress;

            // One pixel wider and taller than the internal resolution, so no edge is left
            // uncovered after the sprite matrix scales it.
            mGame.SpriteBatch.Draw(
                mGame.WhitePixelTex,
                new Rectangle( 0, 0, Resolution.InternalMode.Width + 1, Resolution.InternalMode.Height + 1 ),
                vFadeColor );

            mGame.SpriteBatch.End();
        }
        private void DrawStats()
        {
            mGame.SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, mGame.SpriteMatrix );

            if ( DisplayLastMatchStats )
            {
                // The banner is centred horizontally, with Y driven by the slide-in animation.
                mGame.SpriteBatch.Draw(
                    mTeamPanelTex,
                    new Vector2( Resolution.InternalMode.Width / 2f - mTeamPanelTex.Width / 2f, mTeamPanelAnim.CurrentValue ),
                    Color.White );

                // The origin is the texture centre, so the 2-to-1 scale shrinks about the middle.
                // Half the texture size is added to the position to offset that origin.
                mGame.SpriteBatch.Draw(
                    mTeamSymbolTex,
                    new Vector2( Resolution.InternalMode.Width / 2f - mTeamPanelTex.Width / 2f + 40 + mTeamSymbolTex.Width / 2f, mTeamPanelAnim.CurrentValue + 15 + mTeamSymbolTex.Height / 2f ),
                    null,
                    Color.White * mTeamSymbolFadeAnim.CurrentValue,
                    0,
                    new Vector2( mTeamSymbolTex.Width, mTeamSymbolTex.Height ) / 2f,
                    mTeamSymbolAnim.CurrentValue,
                    SpriteEffects.None,
                    0 );
                // Text starts 40 pixels right of the symbol's right edge: panel left + 40 margin +
                // symbol width + 40.
                mGame.DrawBlurredText(
                    mGame.MenuFont,
                    mstrTeamWins,
                    new Vector2( Resolution.InternalMode.Width / 2f - mTeamPanelTex.Width / 2f + 40 + 40 + mTeamSymbolTex.Width, mTeamPanelAnim.CurrentValue + 25 ) );

                mGame.DrawBlurredText(
                    mGame.BigFont,
                    mstrWinningTeamMembers,
                    new Vector2( Resolution.InternalMode.Width / 2f - mTeamPanelTex.Width / 2f + 40 + 40 + mTeamSymbolTex.Width, mTeamPanelAnim.CurrentValue + 25 + 60 ) );

                float fStartX = 0f;
                for ( int iTeam = 0; iTeam < mGame.ArenaInGame.GameMode.Teams.Length; ++iTeam )
                {
                    if ( mGame.ArenaInGame.GameMode.Teams[ iTeam ] != null )
                    {
                        // Each non-null team gets a symbol and its score on one row, 110 pixels
                        // below the banner's title.
                        Vector2 vTeamScorePosition = new Vector2( Resolution.InternalMode.Width / 2f - mTeamPanelTex.Width / 2f + 40 + 40 + mTeamSymbolTex.Width + fStartX, mTeamPanelAnim.CurrentValue + 25 + 110 );
                        mGame.SpriteBatch.Draw(
                            mGameInstance.TeamSymbolTexs[ iTeam ],
                            vTeamScorePosition,
                            Color.White );
                        // Spacing uses the width of team 0's symbol for every team, so all symbols
                        // are assumed to share one width.
                        vTeamScorePosition.X += mGameInstance.TeamSymbolTexs[ 0 ].Width + 20;
                        vTeamScorePosition.Y += 5;
                        mGame.DrawBlurredText(
                            mGame.BigFont,
                            mGame.ArenaInGame.GameMode.Teams[ iTeam ].Score.ToString(),
                            vTeamScorePosition,
                            Color.White );
                        // Moves the next team one symbol width plus 100 pixels to the right.
                        fStartX += mGameInstance.TeamSymbolTexs[ 0 ].Width + 100;
                    }
                }

                mGame.DrawBlurredText(
                    mGame.BigFont,
                    mstrTournamentRound,
                    new Vector2( Resolution.InternalMode.Width / 2f - mTeamPanelTex.Width / 2f + 40 + 40 + mTeamSymbolTex.Width, mTeamPanelAnim.CurrentValue + 25 + 180 ) );
            }

            // Draw stats panels
            for ( int iPlayer = 0; iPlayer < stenciL.MaxPlayers; ++iPlayer )
            {
                // The background panel is drawn for every slot, even empty ones. Panels are 475
                // pixels apart starting at Y 305.
                mGame.SpriteBatch.Draw(
                    mPlayerStatsPanelTex,
                    new Vector2( iPlayer * 475, 305 ),
                    Color.White );

                if ( mGameInstance.Players.ContainsKey( iPlayer ) )
                {
                    // In lifetime mode a slot is filled only while its gamepad is connected. In
                    // last-match mode it is filled whenever the player exists.
                    if ( DisplayLastMatchStats || mGame.GamePadMgr.GamePadStates[ iPlayer ].IsConnected )
                    {
                        Player player = mGameInstance.Players[ iPlayer ];

                        mGame.SpriteBatch.Draw(
                            mPlayerPanelHeaderTex,
                            new Vector2( iPlayer * 475 + 25, 330 ),
                            player.SkinColor );
                        mGame.SpriteBatch.Draw(
                            player.PlayerPicture,
                            new Vector2( iPlayer * 475 + 25 + 15, 345 ),
                            Color.White );
                        // Text starts after the 25 margin, 15 inset, 64-pixel picture and 15 gap.
                        mGame.DrawBlurredText(
                            mGame.SmallFont,
                            player.PlayerName,
                            new Vector2( iPlayer * 475 + 25 + 15 + 64 + 15, 345 ) ); // pictureWidth: 64px

                        if ( DisplayLastMatchStats )
                        {
                            mGame.DrawBlurredText(
                                mGame.SmallFont,
                                string.Format( Strings.TeamName, player.PlayerTeam + 1 ),
                                new Vector2( iPlayer * 475 + 25 + 15 + 64 + 15, 375 ),
                                Color.White * 0.5f );

                        }

                        if ( mabReadyPlayers[ iPlayer ] )
                        {
                            // Both lines are centred on the panel's midpoint, 250 pixels from its
                            // left edge. The second line sits one line height of the first below
                            // it.
                            mGame.SpriteBatch.DrawString(
                                mGame.BigFont,
                                Strings.GameStatsWaiting1,
                                new Vector2( iPlayer * 475 + 250 - mGame.BigFont.MeasureString( Strings.GameStatsWaiting1 ).X / 2, 450 ),
                                Color.White );
                            mGame.SpriteBatch.DrawString(
                                mGame.BigFont,
                                Strings.GameStatsWaiting2,
                                new Vector2( iPlayer * 475 + 250 - mGame.BigFont.MeasureString( Strings.GameStatsWaiting2 ).X / 2, 450 + mGame.BigFont.MeasureString( Strings.GameStatsWaiting1 ).Y ),
                                Color.White );
                        }
                        else
                        {
                            // In last-match mode the A prompt fades in with mControlPanelAnim; in
                            // lifetime mode it is fully opaque.
                            mGame.SpriteBatch.Draw(
                                mGame.ButtonATex,
                                new Vector2( iPlayer * 475 + 400, 350 ),
                                Color.White * ( DisplayLastMatchStats ? mControlPanelAnim.CurrentValue : 1 ) );

                            if ( maPlayerStatPanels[ iPlayer ] == null )
                            {
                                mGame.SpriteBatch.DrawString(
                                    mGame.BigFont,
                                    Strings.GameStatsNoStats1,
                                    new Vector2( iPlayer * 475 + 250 - mGame.BigFont.MeasureString( Strings.GameStatsNoStats1 ).X / 2, 450 ),
                                    Color.White );
                                mGame.SpriteBatch.DrawString(
                                    mGame.BigFont,
                                    Strings.GameStatsNoStats2,
                                    new Vector2( iPlayer * 475 + 250 - mGame.BigFont.MeasureString( Strings.GameStatsNoStats2 ).X / 2, 450 + mGame.BigFont.MeasureString( Strings.GameStatsNoStats1 ).Y ),
                                    Color.White );
                            }
                            else
                            {
                                // End current MenuSpriteBatch usage
                                int iPanelViewportLeft = ( iPlayer * 475 + 50 ) * Resolution.Mode.Width / Resolution.InternalMode.Width;
                                // Scissor rectangles are in back-buffer pixels, so the internal
                                // panel area (X +50, Y 450, 425 by 370) is scaled by Mode.Width /
                                // InternalMode.Width. Height uses the same ratio and the top adds
                                // the viewport's Y offset. Example: width 1280 with internal 1920
                                // puts slot 1's left edge at 525 * 1280 / 1920 = 350. Multiplying
                                // before dividing keeps integer precision.
                                int iPanelViewportTop = Resolution.Viewport.Y + 450 * Resolution.Mode.Width / Resolution.InternalMode.Width;
                                int iPanelViewportWidth = 425 * Resolution.Mode.Width / Resolution.InternalMode.Width;
                                int iPanelViewportHeight = 370 * Resolution.Mode.Width / Resolution.InternalMode.Width;

                                // Scissor rectangle and rasterizer state take effect per Begin, so
                                // the batch is restarted to clip the stat rows to the window.
                                mGame.SpriteBatch.End();
                                mGame.GraphicsDevice.ScissorRectangle = new Rectangle( iPanelViewportLeft, iPanelViewportTop, iPanelViewportWidth, iPanelViewportHeight );
                                mGame.SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, mGame.ScissorRasterizerState, null, mGame.SpriteMatrix );

                                int iRow = 0;
                                foreach ( List<KeyValuePair<string, string>> statList in maPlayerStatPanels[ iPlayer ] )
                                {
                                    foreach ( KeyValuePair<string, string> stat in statList )
                                    {
                                        // Labels are left-aligned at X +50. Values are
                                        // right-aligned to X +450 by subtracting their measured
                                        // width.
                                        mGame.SpriteBatch.DrawString(
                                            mGame.SmallFont,
                                            stat.Key,
                                            new Vector2( iPlayer * 475 + 50, 450 + 40 * iRow - mafStatScrolling[ iPlayer ] ),
                                            Color.White );
                                        mGame.SpriteBatch.DrawString(
                                            mGame.SmallFont,
                                            stat.Value,
                                            new Vector2( iPlayer * 475 + 450 - mGame.SmallFont.MeasureString( stat.Value ).X, 450 + 40 * iRow - mafStatScrolling[ iPlayer ] ),
                                            Color.White );

                                        ++iRow;
                                    }
                                    // Leaves a blank row after each section.
                                    ++iRow;
                                }

                                mGame.SpriteBatch.End();
                                // Restarts without the scissor state so the arrows, drawn outside
                                // the clipped window, stay visible.
                                mGame.SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, null, mGame.SpriteMatrix );

                                // The up arrow appears once scrolled past the top: the right-arrow
                                // texture rotated -90 degrees, centred on the panel at 237.5.
                                if ( mafStatScrolling[ iPlayer ] > 0f )
                                {
                                    mGame.SpriteBatch.Draw(
                                        mRightArrowTex,
                                        new Vector2( iPlayer * 475 + 475 / 2f, 430 ),
                                        null,
                                        Color.White,
                                        -MathHelper.PiOver2,
                                        new Vector2( mRightArrowTex.Width, mRightArrowTex.Height ) / 2,
                                        1f,
                                        SpriteEffects.None,
                                        0 );
                                }
                                // The down arrow stays while more content is below: the same
                                // texture rotated +90 degrees, at Y 830.
                                if ( mafStatScrolling[ iPlayer ] < mafStatMaxScrolling[ iPlayer ] )
                                {
                                    mGame.SpriteBatch.Draw(
                                        mRightArrowTex,
                                        new Vector2( iPlayer * 475 + 475 / 2f, 770 + 60 ),
                                        null,
                                        Color.White,
                                        MathHelper.PiOver2,
                                        new Vector2( mRightArrowTex.Width, mRightArrowTex.Height ) / 2,
                                        1f,
                                        SpriteEffects.None,
                                        0 );
                                }
                            }
                        }
                    }
                }
            }

            mGame.SpriteBatch.End();

            // Confetti is drawn outside the SpriteBatch, after applying the first pass of the
            // level renderer's effect.
            mGameInstance.LevelRenderer.Effect.CurrentTechnique.Passes[ 0 ].Apply();

            // All four emitters are drawn in both modes. Only in last-match mode are they updated
            // and fed by the timeline.
            foreach ( Emitter emitter in maConfettiEmitters )
            {
                emitter.Draw();
            }
        }
    }
}
