namespace stenciL.i18n {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("stenciL.i18n.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AntiGravity {
            get {
                return ResourceManager.GetString("AntiGravity", resourceCulture);
            }
        }

        internal static string ArenaFullVersionOnly01 {
            get {
                return ResourceManager.GetString("ArenaFullVersionOnly01", resourceCulture);
            }
        }

        internal static string ArenaFullVersionOnly02 {
            get {
                return ResourceManager.GetString("ArenaFullVersionOnly02", resourceCulture);
            }
        }

        internal static string ArenaFullVersionOnly03 {
            get {
                return ResourceManager.GetString("ArenaFullVersionOnly03", resourceCulture);
            }
        }

        internal static string Blue {
            get {
                return ResourceManager.GetString("Blue", resourceCulture);
            }
        }

        internal static string CampaignLevel {
            get {
                return ResourceManager.GetString("CampaignLevel", resourceCulture);
            }
        }

        internal static string CancelPurchase {
            get {
                return ResourceManager.GetString("CancelPurchase", resourceCulture);
            }
        }

        internal static string CancelTournament {
            get {
                return ResourceManager.GetString("CancelTournament", resourceCulture);
            }
        }

        internal static string ControlBrake {
            get {
                return ResourceManager.GetString("ControlBrake", resourceCulture);
            }
        }

        internal static string ControlGrapple {
            get {
                return ResourceManager.GetString("ControlGrapple", resourceCulture);
            }
        }

        internal static string ControlGroundDash {
            get {
                return ResourceManager.GetString("ControlGroundDash", resourceCulture);
            }
        }

        internal static string ControlRotate {
            get {
                return ResourceManager.GetString("ControlRotate", resourceCulture);
            }
        }

        internal static string ControlSelfDestruct {
            get {
                return ResourceManager.GetString("ControlSelfDestruct", resourceCulture);
            }
        }

        internal static string ControlShockwave {
            get {
                return ResourceManager.GetString("ControlShockwave", resourceCulture);
            }
        }

        internal static string ControlUpwardsBoost {
            get {
                return ResourceManager.GetString("ControlUpwardsBoost", resourceCulture);
            }
        }

        internal static string CountdownFight {
            get {
                return ResourceManager.GetString("CountdownFight", resourceCulture);
            }
        }

        internal static string CountdownReady {
            get {
                return ResourceManager.GetString("CountdownReady", resourceCulture);
            }
        }

        internal static string CountdownSet {
            get {
                return ResourceManager.GetString("CountdownSet", resourceCulture);
            }
        }

        internal static string CurrentGoals {
            get {
                return ResourceManager.GetString("CurrentGoals", resourceCulture);
            }
        }

        internal static string CurrentGoalsOne {
            get {
                return ResourceManager.GetString("CurrentGoalsOne", resourceCulture);
            }
        }

        internal static string CurrentLives {
            get {
                return ResourceManager.GetString("CurrentLives", resourceCulture);
            }
        }

        internal static string CurrentLivesOne {
            get {
                return ResourceManager.GetString("CurrentLivesOne", resourceCulture);
            }
        }

        internal static string CurrentPoints {
            get {
                return ResourceManager.GetString("CurrentPoints", resourceCulture);
            }
        }

        internal static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }

        internal static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }

        internal static string ExplodeReasonBrokenApart {
            get {
                return ResourceManager.GetString("ExplodeReasonBrokenApart", resourceCulture);
            }
        }

        internal static string ExplodeReasonCrunched {
            get {
                return ResourceManager.GetString("ExplodeReasonCrunched", resourceCulture);
            }
        }

        internal static string ExplodeReasonFallOut {
            get {
                return ResourceManager.GetString("ExplodeReasonFallOut", resourceCulture);
            }
        }

        internal static string ExplodeReasonSelfExploded {
            get {
                return ResourceManager.GetString("ExplodeReasonSelfExploded", resourceCulture);
            }
        }

        internal static string ExplodeReasonTooLate {
            get {
                return ResourceManager.GetString("ExplodeReasonTooLate", resourceCulture);
            }
        }

        internal static string FullScreenMode {
            get {
                return ResourceManager.GetString("FullScreenMode", resourceCulture);
            }
        }

        internal static string GameModeGravitronMode {
            get {
                return ResourceManager.GetString("GameModeGravitronMode", resourceCulture);
            }
        }

        internal static string GameModeObjective {
            get {
                return ResourceManager.GetString("GameModeObjective", resourceCulture);
            }
        }

        internal static string GameModeRespawnTime {
            get {
                return ResourceManager.GetString("GameModeRespawnTime", resourceCulture);
            }
        }

        internal static string GameModeScoreLimit {
            get {
                return ResourceManager.GetString("GameModeScoreLimit", resourceCulture);
            }
        }

        internal static string GameModeTimeLimit {
            get {
                return ResourceManager.GetString("GameModeTimeLimit", resourceCulture);
            }
        }

        internal static string GamePadDisconnected {
            get {
                return ResourceManager.GetString("GamePadDisconnected", resourceCulture);
            }
        }

        internal static string GamePaused {
            get {
                return ResourceManager.GetString("GamePaused", resourceCulture);
            }
        }

        internal static string GameStatsNoStats1 {
            get {
                return ResourceManager.GetString("GameStatsNoStats1", resourceCulture);
            }
        }

        internal static string GameStatsNoStats2 {
            get {
                return ResourceManager.GetString("GameStatsNoStats2", resourceCulture);
            }
        }

        internal static string GameStatsWaiting1 {
            get {
                return ResourceManager.GetString("GameStatsWaiting1", resourceCulture);
            }
        }

        internal static string GameStatsWaiting2 {
            get {
                return ResourceManager.GetString("GameStatsWaiting2", resourceCulture);
            }
        }

        internal static string Goals {
            get {
                return ResourceManager.GetString("Goals", resourceCulture);
            }
        }

        internal static string Green {
            get {
                return ResourceManager.GetString("Green", resourceCulture);
            }
        }

        internal static string GuestPlayerName {
            get {
                return ResourceManager.GetString("GuestPlayerName", resourceCulture);
            }
        }

        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }

        internal static string LevelDifficulty {
            get {
                return ResourceManager.GetString("LevelDifficulty", resourceCulture);
            }
        }

        internal static string LevelDifficultyEasy {
            get {
                return ResourceManager.GetString("LevelDifficultyEasy", resourceCulture);
            }
        }

        internal static string LevelDifficultyHard {
            get {
                return ResourceManager.GetString("LevelDifficultyHard", resourceCulture);
            }
        }

        internal static string LevelDifficultyMedium {
            get {
                return ResourceManager.GetString("LevelDifficultyMedium", resourceCulture);
            }
        }

        internal static string LevelNeedPurchase {
            get {
                return ResourceManager.GetString("LevelNeedPurchase", resourceCulture);
            }
        }

        internal static string LevelNotFinishedYet {
            get {
                return ResourceManager.GetString("LevelNotFinishedYet", resourceCulture);
            }
        }

        internal static string LevelSelectModeLoserChooses {
            get {
                return ResourceManager.GetString("LevelSelectModeLoserChooses", resourceCulture);
            }
        }

        internal static string LevelSelectModeRandom {
            get {
                return ResourceManager.GetString("LevelSelectModeRandom", resourceCulture);
            }
        }

        internal static string LevelSelectModeWinnerChooses {
            get {
                return ResourceManager.GetString("LevelSelectModeWinnerChooses", resourceCulture);
            }
        }

        internal static string LevelTeams {
            get {
                return ResourceManager.GetString("LevelTeams", resourceCulture);
            }
        }

        internal static string LiveProfileRequiredInfo {
            get {
                return ResourceManager.GetString("LiveProfileRequiredInfo", resourceCulture);
            }
        }

        internal static string LiveProfileRequiredTitle {
            get {
                return ResourceManager.GetString("LiveProfileRequiredTitle", resourceCulture);
            }
        }

        internal static string MatchesWon {
            get {
                return ResourceManager.GetString("MatchesWon", resourceCulture);
            }
        }

        internal static string MenuBack {
            get {
                return ResourceManager.GetString("MenuBack", resourceCulture);
            }
        }

        internal static string MenuBackToLevelList {
            get {
                return ResourceManager.GetString("MenuBackToLevelList", resourceCulture);
            }
        }

        internal static string MenuChangeSkin {
            get {
                return ResourceManager.GetString("MenuChangeSkin", resourceCulture);
            }
        }

        internal static string MenuDone {
            get {
                return ResourceManager.GetString("MenuDone", resourceCulture);
            }
        }

        internal static string MenuEditRules {
            get {
                return ResourceManager.GetString("MenuEditRules", resourceCulture);
            }
        }

        internal static string MenuItemAchievements {
            get {
                return ResourceManager.GetString("MenuItemAchievements", resourceCulture);
            }
        }

        internal static string MenuItemBuy {
            get {
                return ResourceManager.GetString("MenuItemBuy", resourceCulture);
            }
        }

        internal static string MenuItemCampaign {
            get {
                return ResourceManager.GetString("MenuItemCampaign", resourceCulture);
            }
        }

        internal static string MenuItemCheckForUpdates {
            get {
                return ResourceManager.GetString("MenuItemCheckForUpdates", resourceCulture);
            }
        }

        internal static string MenuItemControls {
            get {
                return ResourceManager.GetString("MenuItemControls", resourceCulture);
            }
        }

        internal static string MenuItemCredits {
            get {
                return ResourceManager.GetString("MenuItemCredits", resourceCulture);
            }
        }

        internal static string MenuItemExit {
            get {
                return ResourceManager.GetString("MenuItemExit", resourceCulture);
            }
        }

        internal static string MenuItemHallOfFame {
            get {
                return ResourceManager.GetString("MenuItemHallOfFame", resourceCulture);
            }
        }

        internal static string MenuItemLoserChooses {
            get {
                return ResourceManager.GetString("MenuItemLoserChooses", resourceCulture);
            }
        }

        internal static string MenuItemMusicVolume {
            get {
                return ResourceManager.GetString("MenuItemMusicVolume", resourceCulture);
            }
        }

        internal static string MenuItemOptions {
            get {
                return ResourceManager.GetString("MenuItemOptions", resourceCulture);
            }
        }

        internal static string MenuItemPlay {
            get {
                return ResourceManager.GetString("MenuItemPlay", resourceCulture);
            }
        }

        internal static string MenuItemQuit {
            get {
                return ResourceManager.GetString("MenuItemQuit", resourceCulture);
            }
        }

        internal static string MenuItemRandomGameMode {
            get {
                return ResourceManager.GetString("MenuItemRandomGameMode", resourceCulture);
            }
        }

        internal static string MenuItemResume {
            get {
                return ResourceManager.GetString("MenuItemResume", resourceCulture);
            }
        }

        internal static string MenuItemRounds {
            get {
                return ResourceManager.GetString("MenuItemRounds", resourceCulture);
            }
        }

        internal static string MenuItemSFXVolume {
            get {
                return ResourceManager.GetString("MenuItemSFXVolume", resourceCulture);
            }
        }

        internal static string MenuItemSingleArena {
            get {
                return ResourceManager.GetString("MenuItemSingleArena", resourceCulture);
            }
        }

        internal static string MenuItemTournament {
            get {
                return ResourceManager.GetString("MenuItemTournament", resourceCulture);
            }
        }

        internal static string MenuItemVibration {
            get {
                return ResourceManager.GetString("MenuItemVibration", resourceCulture);
            }
        }

        internal static string MenuReady {
            get {
                return ResourceManager.GetString("MenuReady", resourceCulture);
            }
        }

        internal static string MenuSelect {
            get {
                return ResourceManager.GetString("MenuSelect", resourceCulture);
            }
        }

        internal static string MenuSelectLevel {
            get {
                return ResourceManager.GetString("MenuSelectLevel", resourceCulture);
            }
        }

        internal static string MenuStartArena {
            get {
                return ResourceManager.GetString("MenuStartArena", resourceCulture);
            }
        }

        internal static string NextScoreWins {
            get {
                return ResourceManager.GetString("NextScoreWins", resourceCulture);
            }
        }

        internal static string ObjectiveBomb {
            get {
                return ResourceManager.GetString("ObjectiveBomb", resourceCulture);
            }
        }

        internal static string ObjectiveFrags {
            get {
                return ResourceManager.GetString("ObjectiveFrags", resourceCulture);
            }
        }

        internal static string ObjectiveGoal {
            get {
                return ResourceManager.GetString("ObjectiveGoal", resourceCulture);
            }
        }

        internal static string ObjectiveKoTH {
            get {
                return ResourceManager.GetString("ObjectiveKoTH", resourceCulture);
            }
        }

        internal static string ObjectiveLastManStanding {
            get {
                return ResourceManager.GetString("ObjectiveLastManStanding", resourceCulture);
            }
        }

        internal static string ObjectiveTeamBalls {
            get {
                return ResourceManager.GetString("ObjectiveTeamBalls", resourceCulture);
            }
        }

        internal static string OneMatchWon {
            get {
                return ResourceManager.GetString("OneMatchWon", resourceCulture);
            }
        }

        internal static string PlayerMessageAutoGoal {
            get {
                return ResourceManager.GetString("PlayerMessageAutoGoal", resourceCulture);
            }
        }

        internal static string PlayerMessageScored {
            get {
                return ResourceManager.GetString("PlayerMessageScored", resourceCulture);
            }
        }

        internal static string PlayerNotReady {
            get {
                return ResourceManager.GetString("PlayerNotReady", resourceCulture);
            }
        }

        internal static string PlayerReady {
            get {
                return ResourceManager.GetString("PlayerReady", resourceCulture);
            }
        }

        internal static string PlayerWins {
            get {
                return ResourceManager.GetString("PlayerWins", resourceCulture);
            }
        }

        internal static string PressEnter {
            get {
                return ResourceManager.GetString("PressEnter", resourceCulture);
            }
        }

        internal static string PressStart {
            get {
                return ResourceManager.GetString("PressStart", resourceCulture);
            }
        }

        internal static string PressToJoin {
            get {
                return ResourceManager.GetString("PressToJoin", resourceCulture);
            }
        }

        internal static string RandomLevel {
            get {
                return ResourceManager.GetString("RandomLevel", resourceCulture);
            }
        }

        internal static string RandomTeam {
            get {
                return ResourceManager.GetString("RandomTeam", resourceCulture);
            }
        }

        internal static string Red {
            get {
                return ResourceManager.GetString("Red", resourceCulture);
            }
        }

        internal static string RespawnTime1500ms {
            get {
                return ResourceManager.GetString("RespawnTime1500ms", resourceCulture);
            }
        }

        internal static string RespawnTime500ms {
            get {
                return ResourceManager.GetString("RespawnTime500ms", resourceCulture);
            }
        }

        internal static string RespawnTimeNone {
            get {
                return ResourceManager.GetString("RespawnTimeNone", resourceCulture);
            }
        }

        internal static string RespawnTimeOneSecond {
            get {
                return ResourceManager.GetString("RespawnTimeOneSecond", resourceCulture);
            }
        }

        internal static string RespawnTimeThreeSeconds {
            get {
                return ResourceManager.GetString("RespawnTimeThreeSeconds", resourceCulture);
            }
        }

        internal static string RespawnTimeTwoSeconds {
            get {
                return ResourceManager.GetString("RespawnTimeTwoSeconds", resourceCulture);
            }
        }

        internal static string ScreenSize {
            get {
                return ResourceManager.GetString("ScreenSize", resourceCulture);
            }
        }

        internal static string Shadows {
            get {
                return ResourceManager.GetString("Shadows", resourceCulture);
            }
        }

        internal static string SignIn {
            get {
                return ResourceManager.GetString("SignIn", resourceCulture);
            }
        }

        internal static string StatAttempts {
            get {
                return ResourceManager.GetString("StatAttempts", resourceCulture);
            }
        }

        internal static string StatAutoGoals {
            get {
                return ResourceManager.GetString("StatAutoGoals", resourceCulture);
            }
        }

        internal static string StatBestEnemy {
            get {
                return ResourceManager.GetString("StatBestEnemy", resourceCulture);
            }
        }

        internal static string StatBestFriend {
            get {
                return ResourceManager.GetString("StatBestFriend", resourceCulture);
            }
        }

        internal static string StatCheater {
            get {
                return ResourceManager.GetString("StatCheater", resourceCulture);
            }
        }

        internal static string StatDeaths {
            get {
                return ResourceManager.GetString("StatDeaths", resourceCulture);
            }
        }

        internal static string StatDestroyedEnemies {
            get {
                return ResourceManager.GetString("StatDestroyedEnemies", resourceCulture);
            }
        }

        internal static string StatDoubleKills {
            get {
                return ResourceManager.GetString("StatDoubleKills", resourceCulture);
            }
        }

        internal static string StatExecutions {
            get {
                return ResourceManager.GetString("StatExecutions", resourceCulture);
            }
        }

        internal static string StatFriendlyFires {
            get {
                return ResourceManager.GetString("StatFriendlyFires", resourceCulture);
            }
        }

        internal static string StatGenocides {
            get {
                return ResourceManager.GetString("StatGenocides", resourceCulture);
            }
        }

        internal static string StatGoalAssists {
            get {
                return ResourceManager.GetString("StatGoalAssists", resourceCulture);
            }
        }

        internal static string StatGoals {
            get {
                return ResourceManager.GetString("StatGoals", resourceCulture);
            }
        }

        internal static string StatGoalStreak {
            get {
                return ResourceManager.GetString("StatGoalStreak", resourceCulture);
            }
        }

        internal static string StatKillAssists {
            get {
                return ResourceManager.GetString("StatKillAssists", resourceCulture);
            }
        }

        internal static string StatKills {
            get {
                return ResourceManager.GetString("StatKills", resourceCulture);
            }
        }

        internal static string StatKillsDenied {
            get {
                return ResourceManager.GetString("StatKillsDenied", resourceCulture);
            }
        }

        internal static string StatLongestDomination {
            get {
                return ResourceManager.GetString("StatLongestDomination", resourceCulture);
            }
        }

        internal static string StatLongestKillStreak {
            get {
                return ResourceManager.GetString("StatLongestKillStreak", resourceCulture);
            }
        }

        internal static string StatMatchLoser {
            get {
                return ResourceManager.GetString("StatMatchLoser", resourceCulture);
            }
        }

        internal static string StatMatchResult {
            get {
                return ResourceManager.GetString("StatMatchResult", resourceCulture);
            }
        }

        internal static string StatMatchWinner {
            get {
                return ResourceManager.GetString("StatMatchWinner", resourceCulture);
            }
        }

        internal static string StatNemesis {
            get {
                return ResourceManager.GetString("StatNemesis", resourceCulture);
            }
        }

        internal static string StatNone {
            get {
                return ResourceManager.GetString("StatNone", resourceCulture);
            }
        }

        internal static string StatNoneFeminine {
            get {
                return ResourceManager.GetString("StatNoneFeminine", resourceCulture);
            }
        }

        internal static string StatPlayedColor {
            get {
                return ResourceManager.GetString("StatPlayedColor", resourceCulture);
            }
        }

        internal static string StatPlayedTeam {
            get {
                return ResourceManager.GetString("StatPlayedTeam", resourceCulture);
            }
        }

        internal static string StatPointsPickedUp {
            get {
                return ResourceManager.GetString("StatPointsPickedUp", resourceCulture);
            }
        }

        internal static string StatSpotStreak {
            get {
                return ResourceManager.GetString("StatSpotStreak", resourceCulture);
            }
        }

        internal static string StatSuicideAttacks {
            get {
                return ResourceManager.GetString("StatSuicideAttacks", resourceCulture);
            }
        }

        internal static string StatSurvivalInstincts {
            get {
                return ResourceManager.GetString("StatSurvivalInstincts", resourceCulture);
            }
        }

        internal static string StatTime {
            get {
                return ResourceManager.GetString("StatTime", resourceCulture);
            }
        }

        internal static string StatUselessDeaths {
            get {
                return ResourceManager.GetString("StatUselessDeaths", resourceCulture);
            }
        }

        internal static string StatVictim {
            get {
                return ResourceManager.GetString("StatVictim", resourceCulture);
            }
        }

        internal static string StatVictories {
            get {
                return ResourceManager.GetString("StatVictories", resourceCulture);
            }
        }

        internal static string TeamName {
            get {
                return ResourceManager.GetString("TeamName", resourceCulture);
            }
        }

        internal static string TeamScores {
            get {
                return ResourceManager.GetString("TeamScores", resourceCulture);
            }
        }

        internal static string TeamScoresFiveOrMoreInARow {
            get {
                return ResourceManager.GetString("TeamScoresFiveOrMoreInARow", resourceCulture);
            }
        }

        internal static string TeamScoresFourInARow {
            get {
                return ResourceManager.GetString("TeamScoresFourInARow", resourceCulture);
            }
        }

        internal static string TeamScoresRetribution {
            get {
                return ResourceManager.GetString("TeamScoresRetribution", resourceCulture);
            }
        }

        internal static string TeamScoresThreeInARow {
            get {
                return ResourceManager.GetString("TeamScoresThreeInARow", resourceCulture);
            }
        }

        internal static string TeamScoresTwoInARow {
            get {
                return ResourceManager.GetString("TeamScoresTwoInARow", resourceCulture);
            }
        }

        internal static string TeamWins {
            get {
                return ResourceManager.GetString("TeamWins", resourceCulture);
            }
        }

        internal static string TimeLimit10mn {
            get {
                return ResourceManager.GetString("TimeLimit10mn", resourceCulture);
            }
        }

        internal static string TimeLimit1mn {
            get {
                return ResourceManager.GetString("TimeLimit1mn", resourceCulture);
            }
        }

        internal static string TimeLimit2mn {
            get {
                return ResourceManager.GetString("TimeLimit2mn", resourceCulture);
            }
        }

        internal static string TimeLimit3mn {
            get {
                return ResourceManager.GetString("TimeLimit3mn", resourceCulture);
            }
        }

        internal static string TimeLimit5mn {
            get {
                return ResourceManager.GetString("TimeLimit5mn", resourceCulture);
            }
        }

        internal static string TimeLimitInfinite {
            get {
                return ResourceManager.GetString("TimeLimitInfinite", resourceCulture);
            }
        }

        internal static string TimeUp {
            get {
                return ResourceManager.GetString("TimeUp", resourceCulture);
            }
        }

        internal static string TournamentLevelSelectMode {
            get {
                return ResourceManager.GetString("TournamentLevelSelectMode", resourceCulture);
            }
        }

        internal static string TournamentRound {
            get {
                return ResourceManager.GetString("TournamentRound", resourceCulture);
            }
        }

        internal static string TournamentRounds {
            get {
                return ResourceManager.GetString("TournamentRounds", resourceCulture);
            }
        }

        internal static string TournamentSetup {
            get {
                return ResourceManager.GetString("TournamentSetup", resourceCulture);
            }
        }

        internal static string TrialModeRules {
            get {
                return ResourceManager.GetString("TrialModeRules", resourceCulture);
            }
        }

        internal static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }

        internal static string VSync {
            get {
                return ResourceManager.GetString("VSync", resourceCulture);
            }
        }

        internal static string WaitWhat {
            get {
                return ResourceManager.GetString("WaitWhat", resourceCulture);
            }
        }

        internal static string WindowedMode {
            get {
                return ResourceManager.GetString("WindowedMode", resourceCulture);
            }
        }

        internal static string Yellow {
            get {
                return ResourceManager.GetString("Yellow", resourceCulture);
            }
        }
    }
}
