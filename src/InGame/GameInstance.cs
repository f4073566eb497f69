using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using VectorUI;
using VectorLevel;
using VectorLevel.Entities;
using NuclearWinter;
using NuclearWinter.Animation;
using NuclearWinter.Input;
using SpriteSheetRuntime;
using Box2D.XNA;
using stenciL.InGame.GameObjects;
using stenciL.InGame.GameModes;
using stenciL.i18n;

namespace stenciL.InGame
{
    /// <summary>
    /// Instance of a game. Handles level loading and game objects.
    /// </summary>
    public class GameInstance
    {
        public Color MenuAmbientLightColor = new Color(224, 224, 224);
        public Color DefaultAmbientLightColor = new Color(192, 192, 192);
        public Color SmashDamageAmbientLightColor = new Color(64, 64, 64);

        public const float PhysicsRatio = 20f;

        private const int  PhysicsIterations = 3;

        public Random Random = new Random();

        public float TotalElapsedTime = 0f; 

        private Thread mPhysicsThread;
        private AutoResetEvent mNeedsPhysicsEvent;
        private AutoResetEvent mPhysicsDoneEvent;
        private object mIsDoneLock;
        private volatile bool mbIsDone;

        public bool DisplayFullHUD = true;
        public bool IsPaused = false;

        public LevelRenderer LevelRenderer;
        public Camera Camera;
        public LightMap LightMap;
        private Matrix mLightMapProjection;
        private bool mbRedrawShadows;
        private LevelDesc mLevelDesc;
        private List<StaticBlock> mlBackgroundBlocks;
        private List<StaticBlock> mlUnderBlocks;
        private List<StaticBlock> mlSceneryBlocks;
        private List<StaticBlock> mlLevelBlocks;
        private List<StaticBlock> mlUnderGearsBlocks;
        private List<StaticBlock> mlGearsBlocks;
        private List<GameObject> mlGameObjects;
        private List<GameObject> mlGameObjectsToAdd;
        private List<GameObject> mlGameObjectsToRemove;
        private Dictionary<string, List<GameObject>> maGroups;
        public stenciL Game { get; private set; }
        public ContentManager Content {get; private set;}

        public GameMode GameMode;

        /// <summary>
        /// True if PointInstance game have started
        /// </summary>
        public bool HasGameStarted
        {
            get;
            private set;
        }

        public List<GameObject> PhysicsStepGameObjects
        {
            get;
            private set;
        }

        private Texture2D mDefaultGamerPicture;
        public Texture2D[] TeamSymbolTexs;
        public Texture2D PlayerDotTex;

        /// <summary>
        /// Dictionary associating player index to player
        /// </summary>
        public Dictionary<int, Player> Players
        {
            get;
            private set;
        }

        /// <summary>
        /// Stats for the actual match
        /// </summary>
        public MatchGamerStats MatchGamerStats;

        /// <summary>
        /// The physics world
        /// </summary>
        public World Physics;

        /// <summary>
        /// The physics body of the world (= static objects)
        /// </summary>
        public Body StaticBody;

        /// <summary>
        /// This is to differenciate consecutive vehicle spawning without checkpoint in race mode
        /// </summary>
        public int VehicleSpawnSequence = 0;

        /// <summary>
        /// Active checkpoint defining spawn
        /// </summary>
        public CheckPoint ActiveCheckPoint
        {
            get;
            private set;
        }

        public List<CheckPoint> CheckPoints
        {
            get;
            private set;
        }

        /// <summary>
        /// Spawnpoints in current level
        /// </summary>
        public List<SpawnPoint> SpawnPoints
        {
            get;
            private set;
        }

        /// <summary>
        /// Spots in current level
        /// </summary>
        public List<Spot> Spots
        {
            get;
            private set;
        }

        public Spot ActiveSpot;

        public List<DominationSwitch> DominationSwitches
        {
            get;
            private set;
        }

        public List<BallSpawner> BallSpawners
        {
            get;
            private set;
        }

        public List<string> SavedCollectedStarPickUps;
        public List<string> SavedDestroyedEnemies;

        public int TotalStarPickUps
        {
            get;
            private set;
        }

        public int TotalEnemies
        {
            get;
            private set;
        }

        /// <summary>
        /// Crusher level is going to crush everything (it will unregister itself when starts crushing, because it can't be killed)
        /// </summary>
        public CrusherBar CrusherBar = null;

        public bool IsDisplayingAnimatedText = false;
        private string mstrAnimatedText;
        private Color mAnimatedTextColor;
        private AnimatedValue mAnimatedTextAnim, mAnimatedTextFadeAnim;

        public Texture2D BackgroundTex, BlockFillTex, BlockStrokeTex, GearsFillTex, GearsStrokeTex;

        public SoundEffect TeamScoreSFX;

        private EventHandler<EventArgs> mOnExitingEventHandler, mOnDeviceResetHandler;
        private EventHandler<Microsoft.Xna.Framework.GamerServices.SignedInEventArgs> mGamerSignedInHandler;
        private EventHandler<Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs> mGamerSignedOutHandler;

        public SamplerState WrapSamplerState, ClampSamplerState;
        private BlendState mColorWriteAlphaBlendState, mColorWriteAllBlendState, mShadowBlendState;

        private SpriteSheet mScenerySheet;
        private List<SimpleScenery> mlUnderScenery;
        private List<SimpleScenery> mlAboveScenery;
        private VertexBuffer mUnderSceneryVertexBuffer;
        private VertexBuffer mAboveSceneryVertexBuffer;

        private bool mbCreateBlocks;


        public GameInstance(stenciL _game, string _strLevelFilename, bool _bIsMenu)
            : this(_game, _strLevelFilename, null, _bIsMenu)
        {
            // Nothing to do
        }

        public GameInstance(stenciL _game, string _strLevelFilename, Dictionary<int, int> _aPlayerTeams, bool _bIsMenu)
        {
            Game = _game;
            Content = _bIsMenu ? _game.Content : new ContentManager(Game.Services, "Content");
            IsPaused = false;
            DisplayFullHUD = true;
            TotalElapsedTime = 0f;

            BackgroundTex = Content.Load<Texture2D>("Sprites/InGame/Level/Background");
            BlockFillTex = Content.Load<Texture2D>("Sprites/InGame/Level/BlockFill");
            BlockStrokeTex = Content.Load<Texture2D>("Sprites/InGame/Level/BlockStroke");
            GearsFillTex = Content.Load<Texture2D>("Sprites/InGame/Level/GearsFill");
            GearsStrokeTex = Content.Load<Texture2D>("Sprites/InGame/Level/GearsStroke");
            mDefaultGamerPicture = Content.Load<Texture2D>("Sprites/DefaultGamerPicture");
            TeamSymbolTexs = new Texture2D[stenciL.MaxTeams];
            for (int i = 0; i < stenciL.MaxTeams; ++i)
            {
                TeamSymbolTexs[i] = Content.Load<Texture2D>("Sprites/Menu/SymbolTeam" + (i + 1).ToString());
            }
            TeamScoreSFX = Content.Load<SoundEffect>("Sounds/InGame/TeamScore");
            PlayerDotTex = Content.Load<Texture2D>("Sprites/InGame/HUD/PlayerDot");
            mScenerySheet = Content.Load<SpriteSheet>(_bIsMenu ? "Sprites/InGame/Scenery/MenuScenerySpriteSheet" : "Sprites/InGame/Scenery/InGameScenerySpriteSheet");

            mOnExitingEventHandler = OnExiting;
            mOnDeviceResetHandler = (sender, args) => ResetRendering();
            mGamerSignedInHandler = GamerSignedIn;
            mGamerSignedOutHandler = GamerSignedOut;

            IsDisplayingAnimatedText = false;
            mAnimatedTextAnim = new SmoothValue(0f, 1f, 0.5f);
            mAnimatedTextFadeAnim = new SmoothValue(1f, 0f, 2f);

            mColorWriteAlphaBlendState = new BlendState();
            mColorWriteAlphaBlendState.ColorWriteChannels = ColorWriteChannels.Alpha;
            mColorWriteAlphaBlendState.AlphaDestinationBlend = Blend.One;
            mColorWriteAlphaBlendState.AlphaSourceBlend = Blend.Zero;
            mColorWriteAllBlendState = new BlendState();
            mColorWriteAllBlendState.ColorWriteChannels = ColorWriteChannels.All;
            mColorWriteAllBlendState.AlphaDestinationBlend = Blend.Zero;
            mColorWriteAllBlendState.AlphaSourceBlend = Blend.SourceAlpha;
            mColorWriteAllBlendState.AlphaBlendFunction = BlendFunction.Add;
            mColorWriteAllBlendState.ColorDestinationBlend = Blend.Zero;
            mColorWriteAllBlendState.ColorSourceBlend = Blend.SourceAlpha;
            mColorWriteAllBlendState.ColorBlendFunction = BlendFunction.Add;
            mShadowBlendState = new BlendState();
            mShadowBlendState.AlphaSourceBlend = Blend.One;
            mShadowBlendState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
            mShadowBlendState.AlphaBlendFunction = BlendFunction.Add;
            mShadowBlendState.ColorSourceBlend = Blend.One;
            mShadowBlendState.ColorDestinationBlend = Blend.InverseSourceAlpha;
            mShadowBlendState.ColorBlendFunction = BlendFunction.Add;
            WrapSamplerState = new SamplerState();
            WrapSamplerState.AddressU = TextureAddressMode.Wrap;
            WrapSamplerState.AddressV = TextureAddressMode.Wrap;
            ClampSamplerState = new SamplerState();
            ClampSamplerState.AddressU = TextureAddressMode.Clamp;
            ClampSamplerState.AddressV = TextureAddressMode.Clamp;

            if (_aPlayerTeams == null)
            {
                _aPlayerTeams = new Dictionary<int, int>();
                for (int i = 0; i < stenciL.MaxPlayers; ++i)
                {
                    _aPlayerTeams[i] = i;
                }
            }
            CreatePlayers(_aPlayerTeams);

            mLevelDesc = Content.Load<LevelDesc>(System.IO.Path.Combine("Levels", _strLevelFilename));
            mlBackgroundBlocks = new List<StaticBlock>();
            mlUnderBlocks = new List<StaticBlock>();
            mlSceneryBlocks = new List<StaticBlock>();
            mlLevelBlocks = new List<StaticBlock>();
            mlUnderGearsBlocks = new List<StaticBlock>();
            mlGearsBlocks = new List<StaticBlock>();
            LevelRenderer = new LevelRenderer(_game, mLevelDesc.MapWidth, mLevelDesc.MapHeight);
            LightMap = new LightMap(LevelRenderer, 4, _bIsMenu ? MenuAmbientLightColor : DefaultAmbientLightColor);
            SetupLevelInstance();
        }

        ~GameInstance()
        {
            if (Content != Game.Content)
            {
                Content.Unload();
            }
        }

        private void GamerSignedIn(object sender, SignedInEventArgs e)
        {
            e.Gamer.BeginGetProfile(GetProfileCallback, e.Gamer);
        }

        private void GetProfileCallback(IAsyncResult _result)
        {
            if (_result.IsCompleted)
            {
                SignedInGamer gamer = (SignedInGamer)_result.AsyncState;
                try
                {
                    GamerProfile gamerProfile = gamer.GetProfile();
                    using (System.IO.Stream pictureStream = gamerProfile.GetGamerPicture())
                    {
                        Players[(int)gamer.PlayerIndex].PlayerPicture = Texture2D.FromStream(Game.GraphicsDevice, pictureStream);
                    }
                }
                catch { }
            }
        }

        private void GamerSignedOut(object sender, SignedOutEventArgs e)
        {
            if (Players.ContainsKey((int)e.Gamer.PlayerIndex))
            {
                Players[(int)e.Gamer.PlayerIndex].PlayerPicture = mDefaultGamerPicture;
            }
        }

        public void SetupGameMode(Rules _rules, RulesDef _rulesDef)
        {
            if (ActiveCheckPoint != null)
            {
                GameMode = new RaceMode(this, _rules, _rulesDef);
            }
            else if (Spots.Count > 0)
            {
                GameMode = new SpotArenaMode(this, _rules, _rulesDef);
            }
            else if (DominationSwitches.Count > 0)
            {
                GameMode = new DominationMode(this, _rules, _rulesDef);
            }
            else if (BallSpawners.Count > 0)
            {
                GameMode = new SmashballMode(this, _rules, _rulesDef);
            }
            else
            {
                GameMode = new DeathmatchMode(this, _rules, _rulesDef);
            }
        }

        internal void CommitMatchStats()
        {
            foreach (var player in Players.Values)
            {
                int iMaxFrags = 0;
                PlayerIndex? pMaxFraggerIdx = null;
                foreach (KeyValuePair<PlayerIndex, int> kvp in player.Fraggers)
                {
                    if (kvp.Value > iMaxFrags)
                    {
                        iMaxFrags = kvp.Value;
                        pMaxFraggerIdx = kvp.Key;
                    }
                }
                if (pMaxFraggerIdx != null)
                {
                    MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].Nemesis = Players[(int)pMaxFraggerIdx].PlayerName;
                }
                else
                {
                    MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].Nemesis = Strings.StatNone;
                }

                iMaxFrags = 0;
                PlayerIndex? pBiggestVictimIdx = null;
                foreach (KeyValuePair<PlayerIndex, int> kvp in player.Frags)
                {
                    if (kvp.Value > iMaxFrags)
                    {
                        iMaxFrags = kvp.Value;
                        pBiggestVictimIdx = kvp.Key;
                    }
                }
                if (pBiggestVictimIdx != null)
                {
                    MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].Victim = Players[(int)pBiggestVictimIdx].PlayerName;
                }
                else
                {
                    MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].Victim = Strings.StatNone;
                }

                MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].PlayedColors[(int)player.PlayerIndex]++;
                MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].PlayedTeams[player.PlayerTeam]++;

                foreach (Player pPlayer in Players.Values)
                {
                    if (pPlayer.PlayerTeam == player.PlayerTeam && pPlayer != player)
                    {
                        MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].BestFriend.Add(pPlayer.PlayerName, 1);
                    }
                }
                foreach (Player pPlayer in Players.Values)
                {
                    if (pPlayer.PlayerTeam != player.PlayerTeam && pPlayer != player)
                    {
                        MatchGamerStats.MatchGamerStatsData[(int)player.PlayerIndex].BestEnemy.Add(pPlayer.PlayerName, 1);
                    }
                }
            }
            Game.GamerStats.CommitMatchStats(MatchGamerStats, Players);
        }

        /////////////////////////////////////////////////
        //
        // BUILD
        //
        /////////////////////////////////////////////////

        internal void CreateLevelFromRoot(Group _root)
        {
            foreach (Entity entity in _root.Entities)
            {
                switch (entity.Type)
                {
                    case EntityType.GROUP:
                        Layer eLayer = Layer.Background;
                        switch (entity.Name)
                        {
                            case "Background": eLayer = Layer.Background; break;
                            case "Under": eLayer = Layer.Under; break;
                            case "Scenery": eLayer = Layer.Scenery; break;
                            case "Entities": eLayer = Layer.Entities; break;
                            case "Level": eLayer = Layer.Level; break;
                            case "UnderGears": eLayer = Layer.UnderGears; break;
                            case "Gears": eLayer = Layer.Gears; break;
                            case "Above": eLayer = Layer.Above; break;
                        }
                        VisitGroup(entity as Group, eLayer);
                        break;
                    case EntityType.MARKER:
                        break;
                    case EntityType.PATH:
                        break;
                    case EntityType.TEXT:
                        break;
                    default:
                        break;
                }
            }
        }

        internal void VisitGroup(Group _group, Layer _layer)
        {
            foreach (Entity entity in _group.Entities)
            {
                switch (entity.Type)
                {
                    case EntityType.GROUP:
                        VisitGroup(entity as Group, _layer);
                        break;
                    case EntityType.MARKER:
                        CreateGameObjectFromMarker(entity as Marker, _layer);
                        break;
                    case EntityType.PATH:
                        if (_layer != Layer.Entities && mbCreateBlocks)
                        {
                            // Only create static visual blocks for fill/stroke (physics will be done in a second time)
                            StaticBlock pStaticBlock = new StaticBlock(this, entity as Path, _layer);
                            switch (_layer)
                            {
                                case Layer.Background: mlBackgroundBlocks.Add(pStaticBlock); break;
                                case Layer.Under: mlUnderBlocks.Add(pStaticBlock); break;
                                case Layer.Scenery: mlSceneryBlocks.Add(pStaticBlock); break;                                
                                case Layer.Level: mlLevelBlocks.Add(pStaticBlock); break; // Physics will be done in a separate step
                                case Layer.UnderGears: mlUnderGearsBlocks.Add(pStaticBlock); break;
                                case Layer.Gears: mlGearsBlocks.Add(pStaticBlock); break; // Physics will be done in a separate step
                                default: break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        internal void CreateGameObjectFromMarker(Marker _marker, Layer _layer)
        {
            switch (_marker.MarkerType)
            {
                case "HealthPickup":
                    {
                        HealthPickup pHealth = new HealthPickup(this, _marker);
                        pHealth.Spawn(_marker.Position);
                        mlGameObjects.Add(pHealth);
                    }
                    break;
                case "SmashDamage":
                case "SmashDamageNoRespawn":
                case "SmashDamageFastRespawn":
                    {
                        SmashDamagePickup pSmash = new SmashDamagePickup(this, _marker);
                        mlGameObjects.Add(pSmash);
                    }
                    break;
                case "PointPickup":
                    {
                        StarPickup pStar = new StarPickup(this, _marker);
                        mlGameObjects.Add(pStar);
                        ++TotalStarPickUps;
                    }
                    break;
                case "Pivot":
                    {
                        PinCross pPin = new PinCross(this, _marker);
                        mlGameObjects.Add(pPin);
                    }
                    break;
                case "PipeCrack":
                    {
                        PipeCrack pPipeCrack = new PipeCrack(this, _marker);
                        mlGameObjects.Add(pPipeCrack);
                    }
                    break;
                case "Mine":
                    {
                        Mine pMine = new Mine(this, _marker);
                        pMine.Spawn(_marker.Position);
                        mlGameObjects.Add(pMine);
                    }
                    break;
                case "FloatingMine":
                    {
                        FloatingMine pFloatingMine = new FloatingMine(this, _marker);
                        pFloatingMine.Spawn(_marker.Position);
                        mlGameObjects.Add(pFloatingMine);
                    }
                    break;
                case "Watcher":
                    {
                        Watcher pWatcher = new Watcher(this, _marker);
                        mlGameObjects.Add(pWatcher);
                    }
                    break;
                case "Swarmer":
                    {
                        Swarmer pSwarmer = new Swarmer(this, _marker);
                        mlGameObjects.Add(pSwarmer);
                        ++TotalEnemies;
                    }
                    break;
                case "Booster":
                case "StrongBooster":
                    {
                        Booster pBooster = new Booster(this, _marker, _marker.MarkerType == "StrongBooster");
                        mlGameObjects.Add(pBooster);
                    }
                    break;
                case "Spikes":
                    {
                        Spikes pSpikes = new Spikes(this, _marker);
                        mlGameObjects.Add(pSpikes);
                    }
                    break;
                case "Pebble":
                    {
                        Pebble pPebble = new Pebble(this, _marker);
                        mlGameObjects.Add(pPebble);
                    }
                    break;
                case "Rock":
                    {
                        Rock pRock = new Rock(this, _marker);
                        mlGameObjects.Add(pRock);
                    }
                    break;
                case "ShockSwitchOff":
                    {
                        ShockSwitch pSwitch = new ShockSwitch(this, _marker);
                        mlGameObjects.Add(pSwitch);
                    }
                    break;
                case "BallSwitchOff":
                    {
                        BallSwitch pSwitch = new BallSwitch(this, _marker);
                        mlGameObjects.Add(pSwitch);
                    }
                    break;
                case "DoorLockedFull":
                    {
                        Door pDoor = new Door(this, _marker, true);
                        mlGameObjects.Add(pDoor);
                    }
                    break;
                case "DoorUnlockedFull":
                    {
                        Door pDoor = new Door(this, _marker, false);
                        mlGameObjects.Add(pDoor);
                    }
                    break;
                case "LightPlatformOn":
                case "LightPlatformOff":
                case "FallingPlatformOn":
                case "FallingPlatformOff":
                    {
                        FallingPlatform pPlatform = new FallingPlatform(this, _marker, _marker.MarkerType.IndexOf("On") != -1);
                        mlGameObjects.Add(pPlatform);
                    }
                    break;
                case "Slippery":
                    {
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                StaticBlock pStaticBlock = new StaticBlock(this, e as Path, _layer);
                                pStaticBlock.Block.CreateBody(Physics, PhysicsRatio, 0f, 0f);
                                mlSceneryBlocks.Add(pStaticBlock);
                                break;
                            }
                        }
                    }
                    break;
                case "InfoBoard":
                    {
                        Text vTitle = null;
                        Path vBoard = null;
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.TEXT)
                            {
                                vTitle = e as Text;
                            }
                            else if (e.Type == EntityType.PATH)
                            {
                                vBoard = e as Path;
                            }
                        }
                        InfoBoard pInfoBoard = new InfoBoard(this, _marker, vBoard, vTitle);
                        mlGameObjects.Add(pInfoBoard);
                    }
                    break;
                case "AchievementUnlocker":
                    {
                        Text vAchievement = null;
                        Path vUnlocker = null;
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.TEXT)
                            {
                                vAchievement = e as Text;
                            }
                            else if (e.Type == EntityType.PATH)
                            {
                                vUnlocker = e as Path;
                            }
                        }
                        AchievementUnlocker pUnlocker = new AchievementUnlocker(this, _marker, vUnlocker, vAchievement);
                        mlGameObjects.Add(pUnlocker);
                    }
                    break;
                case "CheckPoint":
                    {
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                CheckPoint pCheckpoint = new CheckPoint(this, _marker, e as Path);
                                mlGameObjects.Add(pCheckpoint);
                                CheckPoints.Add(pCheckpoint);
                                break;
                            }
                        }
                    }
                    break;
                case "ActiveCheckPoint":
                    {
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                CheckPoint pCheckpoint = new CheckPoint(this, _marker, e as Path);
                                mlGameObjects.Add(pCheckpoint);
                                CheckPoints.Add(pCheckpoint);
                                SetActiveCheckPoint(pCheckpoint, null);
                                break;
                            }
                        }
                    }
                    break;
                case "LevelEnd":
                    {
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                LevelEnd pLevelEnd = new LevelEnd(this, _marker, e as Path);
                                mlGameObjects.Add(pLevelEnd);
                                break;
                            }
                        }
                    }
                    break;
                case "SpawnPoint":
                    {
                        SpawnPoint pSpawnPoint = new SpawnPoint(this, _marker, SpawnPointType.Any);
                        mlGameObjects.Add(pSpawnPoint);
                        SpawnPoints.Add(pSpawnPoint);
                    }
                    break;
                case "SpawnPointTeam1":
                    {
                        SpawnPoint pSpawnPoint = new SpawnPoint(this, _marker, SpawnPointType.Team1);
                        mlGameObjects.Add(pSpawnPoint);
                        SpawnPoints.Add(pSpawnPoint);
                    }
                    break;
                case "SpawnPointTeam2":
                    {
                        SpawnPoint pSpawnPoint = new SpawnPoint(this, _marker, SpawnPointType.Team2);
                        mlGameObjects.Add(pSpawnPoint);
                        SpawnPoints.Add(pSpawnPoint);
                    }
                    break;
                case "SpawnPointWinningTeam":
                    {
                        SpawnPoint pSpawnPoint = new SpawnPoint(this, _marker, SpawnPointType.WinningTeam);
                        mlGameObjects.Add(pSpawnPoint);
                        SpawnPoints.Add(pSpawnPoint);
                    }
                    break;
                case "SpawnPointLosingTeam":
                    {
                        SpawnPoint pSpawnPoint = new SpawnPoint(this, _marker, SpawnPointType.LosingTeam);
                        mlGameObjects.Add(pSpawnPoint);
                        SpawnPoints.Add(pSpawnPoint);
                    }
                    break;
                case "BallSpawner":
                    {
                        BallSpawner pBallSpawner = new BallSpawner(this, _marker, true);
                        mlGameObjects.Add(pBallSpawner);
                        BallSpawners.Add(pBallSpawner);
                    }
                    break;
                case "ChargedBallSpawner":
                    {
                        BallSpawner pBallSpawner = new BallSpawner(this, _marker, false);
                        mlGameObjects.Add(pBallSpawner);
                        BallSpawners.Add(pBallSpawner);
                    }
                    break;
                case "DominationSwitch":
                    {
                        DominationSwitch pDominationSwitch = new DominationSwitch(this, _marker);
                        mlGameObjects.Add(pDominationSwitch);
                        DominationSwitches.Add(pDominationSwitch);
                    }
                    break;
                case "Bumper":
                    {
                        Bumper pShockBumper = new Bumper(this, _marker);
                        mlGameObjects.Add(pShockBumper);
                    }
                    break;
                case "RopeRock":
                    {
                        RopeRock pRopeRock = new RopeRock(this, _marker);
                        mlGameObjects.Add(pRopeRock);
                    }
                    break;
                case "PinCross":
                    {
                        PinCross pPin = new PinCross(this, _marker);
                        mlGameObjects.Add(pPin);
                    }
                    break;
                case "CircularSaw01":
                case "CircularSaw01CCW":
                    {
                        Path path = null;
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                path = e as Path;
                                break;
                            }
                        }
                        CircularSaw pCircularSaw = new CircularSaw(this, _marker, path, _marker.MarkerType.IndexOf("CCW") == -1);
                        mlGameObjects.Add(pCircularSaw);
                    }
                    break;
                case "GrabPoint":
                case "GrabPointCCW":
                    {
                        Path path = null;
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                path = e as Path;
                                break;
                            }
                        }
                        GrabPoint pGrabPoint = new GrabPoint(this, _marker, path, _marker.MarkerType.IndexOf("CCW") == -1);
                        mlGameObjects.Add(pGrabPoint);
                    }
                    break;
                case "Spot":
                    {
                        Spot pSpot = new Spot(this, _marker);
                        mlGameObjects.Add(pSpot);
                        Spots.Add(pSpot);
                    }
                    break;
                case "Water":
                case "RadioactiveFluid":
                case "AcidFluid":
                    {
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                float fDamageQty = 0f;
                                float fDamageInterval = FluidBox.sfDamageInterval;
                                string strLook = "Water";
                                bool bHasBubble = true;
                                switch (_marker.MarkerType)
                                {
                                    case "RadioactiveFluid":
                                        fDamageQty = 5f;
                                        strLook = "Radioactive";
                                        break;
                                    case "AcidFluid":
                                        fDamageQty = float.PositiveInfinity;
                                        fDamageInterval = 0.01f;
                                        strLook = "Acid";
                                        bHasBubble = false;
                                        break;
                                }
                                FluidBox pFluidBox = new FluidBox(this, e as Path, fDamageQty, fDamageInterval, strLook, bHasBubble);
                                mlGameObjects.Add(pFluidBox);
                                break;
                            }
                        }
                    }
                    break;
                case "DeathZone":
                    {
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                DeathZone pDeathZone = new DeathZone(this, e as Path);
                                mlGameObjects.Add(pDeathZone);
                                break;
                            }
                        }
                    }
                    break;
                case "ForceCamera":
                    {
                        foreach (Entity e in _marker.Parent.Entities)
                        {
                            if (e.Type == EntityType.PATH)
                            {
                                break;
                            }
                        }
                    }
                    break;
                case "HorizontalCrusher":
                case "DownVerticalCrusher":
                case "UpVerticalCrusher":
                    {
                        CrusherBar = new CrusherBar(this, _marker, _marker.MarkerType.Contains("Vertical"), _marker.MarkerType.Contains("Up"));
                        mlGameObjects.Add(CrusherBar);
                    }
                    break;
                default:
                    if (_marker.MarkerType.StartsWith("Scenery"))
                    {
                        Rectangle pSourceRect = new Rectangle();
                        try
                        {
                            pSourceRect = mScenerySheet.SourceRectangle(_marker.MarkerType);
                            SimpleScenery pScenery = new SimpleScenery(pSourceRect, _marker);
                            if (_layer == Layer.Above)
                            {
                                mlAboveScenery.Add(pScenery);
                            }
                            else
                            {
                                mlUnderScenery.Add(pScenery);
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            // Do nothing
                        }
                    }
                    break;
            }
        }

        /////////////////////////////////////////////////
        //
        // START / STOP
        //
        /////////////////////////////////////////////////

        public void Start()
        {
            Game.Exiting += mOnExitingEventHandler;
            Game.GraphicsDevice.DeviceReset += mOnDeviceResetHandler;
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedIn += mGamerSignedInHandler;
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut += mGamerSignedOutHandler;
            foreach (GameObject gameObject in mlGameObjects)
            {
                gameObject.Start();
            }
            GameMode.NotifyGameStarted();
            HasGameStarted = true;

            // Physics has to be singlethreaded to avoid scheduling problems leading to slowmotion
            // No optimization was done for multithread physics apart from general engine optimization (box2D ignores dynamic bodies that are not moving)
            mPhysicsDoneEvent = new AutoResetEvent(true);
            mNeedsPhysicsEvent = new AutoResetEvent(false);
            mbIsDone = false;
            mIsDoneLock = new object();
            mPhysicsThread = new Thread(PhysicsThreadProc);
            mPhysicsThread.Name = "PhysicsThread";
            mPhysicsThread.Start((float)(1d / 60d)); // Physics runs at 60Hz
        }

        /// <summary>
        /// Stop physics thread when exiting application
        /// </summary>
        private void OnExiting(object sender, EventArgs _args)
        {
            StopPhysicsThread();
        }

        /// <summary>
        /// Stop physics thread when stopping game instance
        /// </summary>
        private void StopPhysicsThread()
        {
            if (mPhysicsThread != null && mPhysicsThread.IsAlive)
            {
                lock (mIsDoneLock)
                {
                    mbIsDone = true;
                }
                mNeedsPhysicsEvent.Set();
                while (mPhysicsThread.IsAlive)
                {
                    // Wait for thread completion
                }
            }
        }

        /// <summary>
        /// Call this method if the device was reset. For example, this is useful when switching from Windows to Phone 7 compatible device.
        /// The device manager is going to notify a device reset, which means that device resources are being deleted: we have to recreate
        /// RenderTargets (actually, those created within the LevelRenderer instance) and LightMap texture
        /// ResetRendering() does that job
        /// </summary>
        public void ResetRendering()
        {
            LightMap = new LightMap(LevelRenderer, 4, LightMap != null ? LightMap.AmbientLightColor : DefaultAmbientLightColor);
            mLightMapProjection = Matrix.CreateOrthographicOffCenter(0f, Resolution.Mode.Width, Resolution.Mode.Height, 0f, 0f, 1f);
            mbRedrawShadows = true;

            LevelRenderer.BatchStartSprite(mScenerySheet.Texture);
            for (int i = 0; i < mlUnderScenery.Count; ++i)
            {
                mlUnderScenery[i].BatchDraw(LevelRenderer);
            }
            if (LevelRenderer.BatchedSpritesCount > 0)
            {
                if (mUnderSceneryVertexBuffer != null)
                {
                    mUnderSceneryVertexBuffer.Dispose();
                }
                mUnderSceneryVertexBuffer = new VertexBuffer(Game.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, LevelRenderer.BatchedSpritesCount * 3 * 2, BufferUsage.WriteOnly);
                mUnderSceneryVertexBuffer.SetData<VertexPositionColorTexture>(LevelRenderer.BatchSpriteVertices, 0, LevelRenderer.BatchedSpritesCount * 3 * 2);
            }
            LevelRenderer.BatchStartSprite(mScenerySheet.Texture);
            for (int i = 0; i < mlAboveScenery.Count; ++i)
            {
                mlAboveScenery[i].BatchDraw(LevelRenderer);
            }
            if (LevelRenderer.BatchedSpritesCount > 0)
            {
                if (mAboveSceneryVertexBuffer != null)
                {
                    mAboveSceneryVertexBuffer.Dispose();
                }
                mAboveSceneryVertexBuffer = new VertexBuffer(Game.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, LevelRenderer.BatchedSpritesCount * 3 * 2, BufferUsage.WriteOnly);
                mAboveSceneryVertexBuffer.SetData<VertexPositionColorTexture>(LevelRenderer.BatchSpriteVertices, 0, LevelRenderer.BatchedSpritesCount * 3 * 2);
            }

            foreach (StaticBlock block in mlBackgroundBlocks)
            {
                block.InitRender();
            }
            foreach (StaticBlock block in mlUnderBlocks)
            {
                block.InitRender();
            }
            foreach (StaticBlock block in mlSceneryBlocks)
            {
                block.InitRender();
            }
            foreach (StaticBlock block in mlLevelBlocks)
            {
                block.InitRender();
            }
            foreach (StaticBlock block in mlUnderGearsBlocks)
            {
                block.InitRender();
            }
            foreach (StaticBlock block in mlGearsBlocks)
            {
                block.InitRender();
            }
        }

        /// <summary>
        /// Called only at creation (avoid recreating LevelRenderer if not needed)
        /// </summary>
        public void SetupLevelInstance()
        {
            HasGameStarted = false;

            Camera = new Camera(this, Vector2.Zero, 1f);
            Camera.MaxZoom = Math.Max(1f, Math.Min((float)Resolution.InternalMode.Width / (float)LevelRenderer.MapWidth, (float)Resolution.InternalMode.Height / (float)LevelRenderer.MapHeight));

            Physics = new World(new Vector2(0f, 50f), true);
            Physics.ContinuousPhysics = false;
            Physics.ContactListener = new ContactListener();
            BodyDef pBodyDef = new BodyDef();
            pBodyDef.type = BodyType.Static;
            StaticBody = Physics.CreateBody(pBodyDef);

            mlGameObjects = new List<GameObject>();
            mlGameObjectsToAdd = new List<GameObject>();
            mlGameObjectsToRemove = new List<GameObject>();
            maGroups = new Dictionary<string, List<GameObject>>();
            PhysicsStepGameObjects = new List<GameObject>();

            Spots = new List<Spot>();
            BallSpawners = new List<BallSpawner>();
            ActiveSpot = null;

            SpawnPoints = new List<SpawnPoint>();
            CheckPoints = new List<CheckPoint>(); // Checkpoints are also spawnpoints for the next checkpoint (race mode)

            DominationSwitches = new List<DominationSwitch>();

            SavedCollectedStarPickUps = new List<string>();
            SavedDestroyedEnemies = new List<string>();
            TotalStarPickUps = 0;
            TotalEnemies = 0;

            CrusherBar = null;

            mlUnderScenery = new List<SimpleScenery>();
            mlAboveScenery = new List<SimpleScenery>();

            mbCreateBlocks = mlLevelBlocks.Count == 0;
            CreateLevelFromRoot(mLevelDesc.Root);
            if (!mbCreateBlocks)
            {
                foreach (StaticBlock staticBlock in mlLevelBlocks)
                {
                    staticBlock.CreateBody();
                }
            }

            CreateVehicles();

            MatchGamerStats = new MatchGamerStats();
            foreach (Player pPlayer in Players.Values)
            {
                MatchGamerStats.MatchGamerStatsData[(int)pPlayer.PlayerIndex] = new GamerStatsData("");
            }

            ResetRendering();

            GC.Collect();
        }

        /// <summary>
        /// Call this to stop instance and release resources
        /// </summary>
        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool _bClearContent)
        {
            GamePad.SetVibration(PlayerIndex.One, 0f, 0f);
            GamePad.SetVibration(PlayerIndex.Two, 0f, 0f);
            GamePad.SetVibration(PlayerIndex.Three, 0f, 0f);
            GamePad.SetVibration(PlayerIndex.Four, 0f, 0f);

            StopPhysicsThread();
            if (mPhysicsDoneEvent != null)
            {
                mPhysicsDoneEvent.Dispose();
                mNeedsPhysicsEvent.Dispose();
            }

            Game.GraphicsDevice.DeviceReset -= mOnDeviceResetHandler;
            Game.Exiting -= mOnExitingEventHandler;
            SignedInGamer.SignedIn -= mGamerSignedInHandler;
            SignedInGamer.SignedOut -= mGamerSignedOutHandler;

            if (HasGameStarted)
            {
                foreach (GameObject gameObject in mlGameObjects)
                {
                    gameObject.Stop();
                }
            }
            mlGameObjects.Clear();
            mlGameObjectsToAdd.Clear();
            mlGameObjectsToRemove.Clear();
            Physics = null;

            if (_bClearContent)
            {
                if (mUnderSceneryVertexBuffer != null)
                {
                    mUnderSceneryVertexBuffer.Dispose();
                }
                if (mAboveSceneryVertexBuffer != null)
                {
                    mAboveSceneryVertexBuffer.Dispose();
                }
                mLevelDesc = null;
                mlBackgroundBlocks.Clear();
                mlUnderBlocks.Clear();
                mlSceneryBlocks.Clear();
                mlLevelBlocks.Clear();
                mlUnderGearsBlocks.Clear();
                mlGearsBlocks.Clear();
                mlUnderScenery.Clear();
                mlAboveScenery.Clear();
                LevelRenderer = null;
                Players = null;
                LightMap = null;
                if (Content != Game.Content)
                {
                    Content.Unload();
                }
            }
        }

        /////////////////////////////////////////////////
        //
        // CREATE
        //
        /////////////////////////////////////////////////

        internal void CreatePlayers(Dictionary<int, int> _aPlayerTeams)
        {
            Players = new Dictionary<int, Player>();
            foreach (KeyValuePair<int, int> kvp in _aPlayerTeams)
            {
                int iPlayerNumber = kvp.Key;
                int iTeam = kvp.Value;
                Texture2D tPlayerPicture = mDefaultGamerPicture;
                if (Gamer.SignedInGamers[(PlayerIndex)(iPlayerNumber)] != null)
                {
                    try
                    {
                        using (System.IO.Stream pictureStream = Gamer.SignedInGamers[(PlayerIndex)(iPlayerNumber)].GetProfile().GetGamerPicture())
                        {
                            tPlayerPicture = Texture2D.FromStream(Game.GraphicsDevice, pictureStream);
                        }
                    }
                    catch { }
                }
                Player pPlayer = new Player(this, (PlayerIndex)(iPlayerNumber), tPlayerPicture, iTeam);
                Players[iPlayerNumber] = pPlayer;
            }
        }

        internal void CreateVehicles()
        {
            int i = 0;
            foreach (Player player in Players.Values)
            {
                player.Vehicle = new Vehicle(this, new Marker(Player.PlayerSkinNames[i] + "Vehicle", null, "Vehicle", "", Vector2.Zero, Vector2.Zero, 0f, Vector2.One, Color.White), player);
                mlGameObjects.Add(player.Vehicle);
                i++;
            }
        }

        /////////////////////////////////////////////////
        //
        // UPDATE
        //
        /////////////////////////////////////////////////

        private void PhysicsThreadProc(object _threadArgs)
        {
            // Physics start on not-main thread
#if XBOX
            int[] physicsCores = { 4 };
            Thread.CurrentThread.SetProcessorAffinity(physicsCores);
#endif

            float fElapsedTime = (float)_threadArgs;
            bool bIsDone = false;
            float fElapsedTimeInc = fElapsedTime / PhysicsIterations;
            while (!bIsDone)
            {
                mNeedsPhysicsEvent.WaitOne();

                for (int i = 0; i < PhysicsIterations; ++i)
                {
                    foreach (GameObject gameObject in PhysicsStepGameObjects)
                    {
                        gameObject.PhysicsStepUpdate(fElapsedTimeInc);
                    }
                    Physics.Step(fElapsedTimeInc, 2, 1);
                }

                mPhysicsDoneEvent.Set();

                lock (mIsDoneLock)
                {
                    bIsDone = mbIsDone;
                }
            }
        }

        public void Update(GameTime _time)
        {
            float fElapsedTime = 1f / 60f;
            
            if (IsPaused || ((GameMode.IsCompleted() && GameMode.FreezeOnComplete)))
            {
                if (!IsPaused)
                {
                    UpdateHUD(fElapsedTime); // Still updating HUD if finished or completed
                    UpdateAnimatedText(fElapsedTime);
                }
                GamePad.SetVibration(PlayerIndex.One, 0f, 0f);
                GamePad.SetVibration(PlayerIndex.Two, 0f, 0f);
                GamePad.SetVibration(PlayerIndex.Three, 0f, 0f);
                GamePad.SetVibration(PlayerIndex.Four, 0f, 0f);
                return;
            }

            if (HasGameStarted)
            {
                TotalElapsedTime += fElapsedTime;

                mPhysicsDoneEvent.WaitOne();
                foreach (Player player in Players.Values)
                {
                    // Wanted to disable local controller read here (and deduce it by virtue of read in vehicle)
                    // But it causes problems all over the place in vehicles because camera update is done independently of vehicle update
                    // Players update can't be done in GameObjects list because of different order level
                    // Shortest solution is to duplicate update order to have Camera updated on vehicle
                    player.Update(fElapsedTime);
                    player.ReadInputFromController(false);
                }

                for (int i = 0; i < mlGameObjects.Count; ++i)
                {
                    mlGameObjects[i].Update(fElapsedTime);
                }

                for (int i = 0; i < mlGameObjectsToAdd.Count; ++i)
                {
                    mlGameObjects.Add(mlGameObjectsToAdd[i]);
                    mlGameObjectsToAdd[i].Start();
                }
                mlGameObjectsToAdd.Clear();
                for (int i = 0; i < mlGameObjectsToRemove.Count; ++i)
                {
                    mlGameObjects.Remove(mlGameObjectsToRemove[i]);
                }
                mlGameObjectsToRemove.Clear();
            }

            Camera.Update(fElapsedTime);

            GameMode.Update(fElapsedTime);

            UpdateHUD(fElapsedTime);
            UpdateAnimatedText(fElapsedTime);

            if (HasGameStarted)
            {
                mNeedsPhysicsEvent.Set();
            }
        }

        private void UpdateHUD(float _fElapsedTime)
        {
            foreach (Player player in Players.Values)
            {
                player.PlayerFrame.Update(_fElapsedTime);
            }
        }

        private void UpdateAnimatedText(float _fElapsedTime)
        {
            if (IsDisplayingAnimatedText)
            {
                mAnimatedTextAnim.Update(_fElapsedTime);
                mAnimatedTextFadeAnim.Update(_fElapsedTime);
                if (mAnimatedTextAnim.Time >= mAnimatedTextAnim.Duration && mAnimatedTextFadeAnim.Time >= mAnimatedTextFadeAnim.Duration)
                {
                    IsDisplayingAnimatedText = false;
                }
            }
        }

        /////////////////////////////////////////////////
        //
        // DRAW
        //
        /////////////////////////////////////////////////

        public void Draw()
        {
            Draw(null);
        }

        public void Draw(Action _drawUnderCallback)
        {           
            // Enable texturing and vertex colors
            LevelRenderer.Effect.View = Camera.View;
            LevelRenderer.Effect.Projection = Camera.Projection;
            Game.GraphicsDevice.Viewport = Resolution.DefaultViewport;

            mbRedrawShadows = !mbRedrawShadows;

            if (mbRedrawShadows)
            {
                LightMap.PrepareLightMap();

                foreach (Player player in Players.Values)
                {
                    if (player.Vehicle.IsSpawned)
                    {
                        LightMap.ClearAlphaToOne();

                        Game.GraphicsDevice.BlendState = mColorWriteAlphaBlendState; // Don't write on color channels
                        Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                        LevelRenderer.Effect.TextureEnabled = false;

                        foreach (EffectPass pass in LevelRenderer.Effect.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            for (int i = 0; i < mlLevelBlocks.Count; ++i)
                            {
                                mlLevelBlocks[i].DrawShadow(player.Vehicle.Light);
                            }
                        }

                        Game.GraphicsDevice.BlendState = mColorWriteAllBlendState;
                        VectorLevel.Light pLight = player.Vehicle.Light;
                        Vector2 vCenter = new Vector2(pLight.LightTex.Width / 2, pLight.LightTex.Height / 2);
                        float fScale = pLight.Range / (pLight.LightTex.Width / 2f);
                        LevelRenderer.Effect.TextureEnabled = true;
                        foreach (EffectPass pass in LevelRenderer.Effect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            LevelRenderer.DrawSprite(pLight.LightTex, pLight.Position, pLight.Color, pLight.Angle, vCenter, fScale);
                        }
                    }
                }
                for (int i = 0; i < BallSpawners.Count; ++i)
                {
                    BallSpawner ballSpawner = BallSpawners[i];
                    if (ballSpawner.Ball.IsSpawned)
                    {
                        LightMap.ClearAlphaToOne();

                        Game.GraphicsDevice.BlendState = mColorWriteAlphaBlendState; // Don't write on color channels
                        Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                        LevelRenderer.Effect.TextureEnabled = false;

                        foreach (EffectPass pass in LevelRenderer.Effect.CurrentTechnique.Passes)
                        {
                            pass.Apply();

                            foreach (StaticBlock block in mlLevelBlocks)
                            {
                                block.DrawShadow(ballSpawner.Ball.Light);
                            }
                        }

                        Game.GraphicsDevice.BlendState = mColorWriteAllBlendState;
                        VectorLevel.Light pLight = ballSpawner.Ball.Light;
                        Vector2 vCenter = new Vector2(pLight.LightTex.Width / 2, pLight.LightTex.Height / 2);
                        float fScale = pLight.Range / (pLight.LightTex.Width / 2f);
                        LevelRenderer.Effect.TextureEnabled = true;
                        foreach (EffectPass pass in LevelRenderer.Effect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            LevelRenderer.DrawSprite(pLight.LightTex, pLight.Position, pLight.Color, pLight.Angle, vCenter, fScale);
                        }
                    }
                }
                if (ActiveSpot != null)
                {
                    LightMap.ClearAlphaToOne();

                    Game.GraphicsDevice.BlendState = mColorWriteAlphaBlendState; // Don't write on color channels
                    Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                    LevelRenderer.Effect.TextureEnabled = false;

                    foreach (EffectPass pass in LevelRenderer.Effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();

                        foreach (StaticBlock block in mlLevelBlocks)
                        {
                            block.DrawShadow(ActiveSpot.Light);
                        }
                    }

                    Game.GraphicsDevice.BlendState = mColorWriteAllBlendState;
                    VectorLevel.Light pLight = ActiveSpot.Light;
                    Vector2 vCenter = new Vector2(pLight.LightTex.Width / 2, pLight.LightTex.Height / 2);
                    float fScale = pLight.Range / (pLight.LightTex.Width / 2f);
                    LevelRenderer.Effect.TextureEnabled = true;
                    foreach (EffectPass pass in LevelRenderer.Effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        LevelRenderer.DrawSprite(pLight.LightTex, pLight.Position, pLight.Color, pLight.Angle, vCenter, fScale);
                    }
                }

                LightMap.EndLightMap();
            }

            Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            Game.GraphicsDevice.Viewport = Resolution.Viewport;

            foreach (EffectPass pass in LevelRenderer.Effect.CurrentTechnique.Passes)
            {
                Game.GraphicsDevice.SamplerStates[0] = WrapSamplerState;
                LevelRenderer.Effect.Texture = BackgroundTex;
                LevelRenderer.Effect.TextureEnabled = true;
                LevelRenderer.Effect.VertexColorEnabled = false;
                pass.Apply();
                for (int i = 0; i < mlBackgroundBlocks.Count; ++i)
                {
                    mlBackgroundBlocks[i].DrawFill();
                }

                LevelRenderer.Effect.TextureEnabled = false;
                LevelRenderer.Effect.VertexColorEnabled = true;
                pass.Apply();
                for (int i = 0; i < mlUnderBlocks.Count; ++i)
                {
                    mlUnderBlocks[i].DrawFill();
                    mlUnderBlocks[i].DrawStroke();
                }

                Game.GraphicsDevice.SamplerStates[0] = ClampSamplerState;
                LevelRenderer.Effect.TextureEnabled = true;
                LevelRenderer.Effect.VertexColorEnabled = true;
                if (mUnderSceneryVertexBuffer != null)
                {
                    LevelRenderer.BatchDrawPrepared(mScenerySheet.Texture, mUnderSceneryVertexBuffer);
                }
                for (int i = 0; i < mlGameObjects.Count; ++i)
                {
                    mlGameObjects[i].DrawUnder();
                }
                
                LevelRenderer.Effect.TextureEnabled = false;
                LevelRenderer.Effect.VertexColorEnabled = true;
                pass.Apply();
                for (int i = 0; i < mlSceneryBlocks.Count; ++i)
                {
                    mlSceneryBlocks[i].DrawFill();
                    mlSceneryBlocks[i].DrawStroke();
                }

                if (_drawUnderCallback != null)
                {
                    _drawUnderCallback();
                }

                LevelRenderer.Effect.TextureEnabled = true;
                LevelRenderer.Effect.VertexColorEnabled = true;
                pass.Apply();
                for (int i = 0; i < mlGameObjects.Count; ++i)
                {
                    mlGameObjects[i].DrawLevel();
                }

                Game.GraphicsDevice.BlendState = mShadowBlendState;
                LevelRenderer.Effect.TextureEnabled = true;
                LevelRenderer.Effect.View = Matrix.Identity;
                LevelRenderer.Effect.Projection = mLightMapProjection;
                LevelRenderer.DrawSprite(LightMap.LightMapTex, Vector2.Zero, Color.White, 0f, Vector2.Zero, LightMap.LightMapSizeFactor);

                Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                LevelRenderer.Effect.Projection = Camera.Projection;
                LevelRenderer.Effect.View = Camera.View;

                Game.GraphicsDevice.SamplerStates[0] = WrapSamplerState;
                LevelRenderer.Effect.Texture = BlockFillTex;
                LevelRenderer.Effect.TextureEnabled = true;
                LevelRenderer.Effect.VertexColorEnabled = false;
                pass.Apply();
                for (int i = 0; i < mlLevelBlocks.Count; ++i)
                {
                    mlLevelBlocks[i].DrawFill();
                }
                LevelRenderer.Effect.Texture = BlockStrokeTex;
                pass.Apply();
                for (int i = 0; i < mlLevelBlocks.Count; ++i)
                {
                    mlLevelBlocks[i].DrawStroke();
                }

                LevelRenderer.Effect.TextureEnabled = false;
                LevelRenderer.Effect.VertexColorEnabled = true;
                pass.Apply();
                for (int i = 0; i < mlUnderGearsBlocks.Count; ++i)
                {
                    mlUnderGearsBlocks[i].DrawFill();
                    mlUnderGearsBlocks[i].DrawStroke();
                }

                Game.GraphicsDevice.SamplerStates[0] = WrapSamplerState;
                LevelRenderer.Effect.TextureEnabled = true;
                LevelRenderer.Effect.VertexColorEnabled = false;
                LevelRenderer.Effect.Texture = GearsFillTex;
                pass.Apply();
                for (int i = 0; i < mlGearsBlocks.Count; ++i)
                {
                    mlGearsBlocks[i].DrawFill();
                }
                LevelRenderer.Effect.Texture = GearsStrokeTex;
                pass.Apply();
                for (int i = 0; i < mlGearsBlocks.Count; ++i)
                {
                    mlGearsBlocks[i].DrawStroke();
                }

                Game.GraphicsDevice.SamplerStates[0] = ClampSamplerState;
                LevelRenderer.Effect.TextureEnabled = true;
                LevelRenderer.Effect.VertexColorEnabled = true;
                for (int i = 0; i < mlGameObjects.Count; ++i)
                {
                    mlGameObjects[i].DrawAbove();
                }

                if (mAboveSceneryVertexBuffer != null)
                {
                    LevelRenderer.BatchDrawPrepared(mScenerySheet.Texture, mAboveSceneryVertexBuffer);
                }

                LevelRenderer.Effect.TextureEnabled = false;
                LevelRenderer.Effect.VertexColorEnabled = true;
                pass.Apply();
                LevelRenderer.DrawLevelBorders();
            }
            DrawHUD();

            if (IsPaused)
            {
                Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Resolution.Scale);
                Color pStencilColor = Color.Black * 0.5f;
                Game.SpriteBatch.Draw(Game.WhitePixelTex, new Rectangle(0, 0, Resolution.InternalMode.Width, Resolution.InternalMode.Height), pStencilColor);
                Game.SpriteBatch.End();
            }
        }

        internal void DrawHUD()
        {
            Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Game.SpriteMatrix);

            foreach (Player player in Players.Values)
            {
                Vehicle vehicle = player.Vehicle;
                if (vehicle.IsAlive && !IsOnScreen(vehicle.Position))
                {
                    Vector2 vFrom = vehicle.Position - Camera.Scroll;
                    Vector2 vTopLeft = new Vector2(vehicle.MarkerSourceRect.Width / 2f, vehicle.MarkerSourceRect.Height / 2f);
                    Vector2 vTopRight = new Vector2(Resolution.InternalMode.Width - vehicle.MarkerSourceRect.Width / 2f, vehicle.MarkerSourceRect.Height / 2f);
                    Vector2 vBottomLeft = new Vector2(vehicle.MarkerSourceRect.Width / 2f, Resolution.InternalMode.Height - vehicle.MarkerSourceRect.Height / 2f);
                    Vector2 vBottomRight = new Vector2(Resolution.InternalMode.Width - vehicle.MarkerSourceRect.Width / 2f, Resolution.InternalMode.Height - vehicle.MarkerSourceRect.Height / 2f);
                    Vector2 vViewportCenter = new Vector2(Resolution.InternalMode.Width / 2f, Resolution.InternalMode.Height / 2f);
                    Vector2 vTo;
                    if (Utils.SegmentIntersect(ref vViewportCenter, ref vFrom, ref vTopLeft, ref vTopRight, out vTo) ||
                        Utils.SegmentIntersect(ref vViewportCenter, ref vFrom, ref vTopLeft, ref vBottomLeft, out vTo) ||
                        Utils.SegmentIntersect(ref vViewportCenter, ref vFrom, ref vBottomLeft, ref vBottomRight, out vTo) ||
                        Utils.SegmentIntersect(ref vViewportCenter, ref vFrom, ref vTopRight, ref vBottomRight, out vTo))
                    {
                        float fAngle = (float)System.Math.Atan2(vFrom.Y - vViewportCenter.Y, vFrom.X - vViewportCenter.X);
                        float fScale = 0.2f + 0.8f / Math.Max(1f, (vTo - vFrom).Length() / 1000f);
                        Game.SpriteBatch.Draw(vehicle.SpriteSheet.Texture, vTo, vehicle.MarkerSourceRect, Color.White, fAngle, new Vector2(vehicle.MarkerSourceRect.Width / 2f, vehicle.MarkerSourceRect.Height / 2f), fScale, SpriteEffects.None, 0f);
                    }
                }
            }
            if (DisplayFullHUD)
            {
                foreach (Player player in Players.Values)
                {
                    player.PlayerFrame.Draw();
                }
                GameMode.DrawHUD();
            }

            DrawAnimatedText();

            Game.SpriteBatch.End();
        }

        /// <summary>
        /// Display text animated from left to right (2s of fading)
        /// </summary>
        /// <param name="_strText"></param>
        /// <param name="_textColor"></param>
        public void DisplayAnimatedText(string _strText, Color _textColor)
        {
            DisplayAnimatedText(_strText, _textColor, 2f);
        }

        /// <summary>
        /// Display text animated from left to right (with a specified fading duration)
        /// </summary>
        /// <param name="_strText"></param>
        /// <param name="_textColor"></param>
        /// <param name="_fFadeDuration"></param>
        public void DisplayAnimatedText(string _strText, Color _textColor, float _fFadeDuration)
        {
            mstrAnimatedText = _strText;
            mAnimatedTextAnim.Time = 0f;
            mAnimatedTextAnim.Duration = mstrAnimatedText.Length * 0.05f;
            mAnimatedTextFadeAnim.Time = 0f;
            mAnimatedTextFadeAnim.Duration = _fFadeDuration;
            mAnimatedTextColor = _textColor;
            IsDisplayingAnimatedText = true;
        }

        public static float WrapAngle(float _fRadians)
        {
            while (_fRadians < -(float)System.Math.PI)
            {
                _fRadians += (float)(System.Math.PI * 2);
            }
            while (_fRadians > (float)System.Math.PI)
            {
                _fRadians -= (float)(System.Math.PI * 2);
            }
            return _fRadians;
        }

        public void DrawAnimatedText()
        {
            if (IsDisplayingAnimatedText)
            {
                Vector2 vTextSize = Game.AnnouncementFont.MeasureString(mstrAnimatedText);
                int iTextLen = (int)(mAnimatedTextAnim.CurrentValue * mstrAnimatedText.Length) + 1;
                Color pFillColor = mAnimatedTextColor * mAnimatedTextFadeAnim.CurrentValue;
                Color pStrokeColor = new Color(pFillColor.R + 50, pFillColor.G + 50, pFillColor.B + 50, pFillColor.A);
                Vector2 vPosition = new Vector2(Resolution.InternalMode.Width / 2f - vTextSize.X / 2f, Resolution.InternalMode.Height / 2f - vTextSize.Y / 2f) + vTextSize / 2;
                if (iTextLen > 1)
                {
                    Game.DrawBlurredText(Game.AnnouncementFont, mstrAnimatedText.Substring(0, iTextLen < mstrAnimatedText.Length ? iTextLen - 1 : mstrAnimatedText.Length), vPosition, pFillColor * 0.80f, pStrokeColor, vTextSize / 2, 1.5f - mAnimatedTextFadeAnim.CurrentValue * 0.5f);
                    Game.DrawBlurredText(Game.AnnouncementStrokeFont, mstrAnimatedText.Substring(0, iTextLen < mstrAnimatedText.Length ? iTextLen - 1 : mstrAnimatedText.Length), vPosition, pFillColor, pStrokeColor, vTextSize / 2, 1.5f - mAnimatedTextFadeAnim.CurrentValue * 0.5f);
                }
                if (iTextLen < mstrAnimatedText.Length)
                {
                    if (iTextLen > 1)
                    {
                        vPosition += new Vector2(Game.AnnouncementFont.MeasureString(mstrAnimatedText.Substring(0, iTextLen - 1)).X * (1.5f - mAnimatedTextFadeAnim.CurrentValue * 0.5f), 0f);
                    }
                    string strSubtext = mstrAnimatedText.Substring(iTextLen - 1, 1);
                    Vector2 vSubTextSize = Game.AnnouncementFont.MeasureString(strSubtext);
                    Game.DrawBlurredText(Game.AnnouncementFont, strSubtext, vPosition - vTextSize / 2 * (1.5f - mAnimatedTextFadeAnim.CurrentValue * 0.5f) + vSubTextSize / 2, Color.White * 0.80f, pStrokeColor, vSubTextSize / 2, 2f);
                    Game.DrawBlurredText(Game.AnnouncementStrokeFont, strSubtext, vPosition - vTextSize / 2 * (1.5f - mAnimatedTextFadeAnim.CurrentValue * 0.5f) + vSubTextSize / 2, Color.White, pStrokeColor, vSubTextSize / 2, 2f);
                }
            }
        }

        public AABB ComputeSubpathAABB(Subpath _subpath)
        {
            AABB pSubpathAABB;
            pSubpathAABB.lowerBound.X = _subpath.Vertices[0].X;
            pSubpathAABB.upperBound.X = _subpath.Vertices[0].X;
            pSubpathAABB.lowerBound.Y = _subpath.Vertices[0].Y;
            pSubpathAABB.upperBound.Y = _subpath.Vertices[0].Y;
            for (int i = 0; i < _subpath.Vertices.Count; ++i)
            {
                if (_subpath.Vertices[i].X < pSubpathAABB.lowerBound.X)
                {
                    pSubpathAABB.lowerBound.X = _subpath.Vertices[i].X;
                }
                if (_subpath.Vertices[i].X > pSubpathAABB.upperBound.X)
                {
                    pSubpathAABB.upperBound.X = _subpath.Vertices[i].X;
                }
                if (_subpath.Vertices[i].Y < pSubpathAABB.lowerBound.Y)
                {
                    pSubpathAABB.lowerBound.Y = _subpath.Vertices[i].Y;
                }
                if (_subpath.Vertices[i].Y > pSubpathAABB.upperBound.Y)
                {
                    pSubpathAABB.upperBound.Y = _subpath.Vertices[i].Y;
                }
            }
            return pSubpathAABB;
        }

        public float GetVolumeAt(Vector2 _vPosition)
        {
            float fVolume = 0f;
            foreach (Player player in Players.Values)
            {
                if (player.Vehicle.IsSpawned)
                {
                    fVolume = Math.Max(fVolume, Math.Min(1f, 200f / Vector2.Distance(player.Vehicle.Position, _vPosition)));
                }
            }
            if (fVolume < 0.1f)
            {
                fVolume = 0;
            }
            return fVolume;
        }

        public bool IsPointInAABB(Vector2 _vPosition, AABB _aabb)
        {
            return (_vPosition.X >= _aabb.lowerBound.X && _vPosition.Y >= _aabb.lowerBound.Y && _vPosition.X <= _aabb.upperBound.X && _vPosition.Y <= _aabb.upperBound.Y);
        }

        public void AddGameObject(GameObject _objectToAdd)
        {
            mlGameObjectsToAdd.Add(_objectToAdd);
        }

        public void RemoveGameObject(GameObject _objectToRemove)
        {
            mlGameObjectsToRemove.Add(_objectToRemove);
        }

        public void SubscribeToGroup(string _strGroupName, GameObject _objectToAdd)
        {
            if (!maGroups.ContainsKey(_strGroupName))
            {
                maGroups[_strGroupName] = new List<GameObject>();
            }
            maGroups[_strGroupName].Add(_objectToAdd);
        }

        public void PublishToGroup(string _strGroupName, string _strMessage)
        {
            if (maGroups.ContainsKey(_strGroupName))
            {
                List<GameObject> pGroup = maGroups[_strGroupName];
                for (int i = 0; i < pGroup.Count; ++i)
                {
                    pGroup[i].ReceiveMessage(_strGroupName, _strMessage);
                }
            }
        }

        public bool IsOnScreen(Vector2 _vPosition)
        {
            return IsOnScreen(_vPosition, 0f);
        }

        public bool IsOnScreen(Vector2 _vPosition, float _fAxisDistance)
        {
            Vector2 vHalfViewport = new Vector2(Resolution.InternalMode.Width / 2f, Resolution.InternalMode.Height / 2f);
            Vector2 vCenter = Camera.Scroll + vHalfViewport;
            return Math.Abs(_vPosition.X - vCenter.X) <= Resolution.InternalMode.Width / 2f / Camera.Zoom + _fAxisDistance &&
                   Math.Abs(_vPosition.Y - vCenter.Y) <= Resolution.InternalMode.Height / 2f / Camera.Zoom + _fAxisDistance;
        }

        public void SetActiveCheckPoint(CheckPoint _checkPoint, Player _player)
        {
            if (ActiveCheckPoint != null)
            {
                ActiveCheckPoint.IsActive = false;
            }
            ActiveCheckPoint = _checkPoint;
            ActiveCheckPoint.IsActive = true;
            ActiveCheckPoint.WasActive = true;
            if (!HasGameStarted)
            {
                Camera.Scroll = new Vector2(ActiveCheckPoint.Position.X - Resolution.InternalMode.Width / 2f, ActiveCheckPoint.Position.Y - Resolution.InternalMode.Height / 2f);
            }
            else
            {
                if (_player != null)
                {
                    GameMode.NotifyCheckPointReached(_player);
                }
            }
        }

        /// <summary>
        /// Has game just finished ?
        /// </summary>
        public bool HasEnded
        {
            get
            {
                return ((GameMode.IsOver() || GameMode.IsCompleted()) && !IsDisplayingAnimatedText);
            }
        }
    }
}
