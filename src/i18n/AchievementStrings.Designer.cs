namespace stenciL.i18n {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AchievementStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AchievementStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("stenciL.i18n.AchievementStrings", typeof(AchievementStrings).Assembly);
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

        internal static string RetributionName {
            get {
                return ResourceManager.GetString("RetributionName", resourceCulture);
            }
        }

        internal static string RetributionDescription {
            get {
                return ResourceManager.GetString("RetributionDescription", resourceCulture);
            }
        }

        internal static string HumiliationName {
            get {
                return ResourceManager.GetString("HumiliationName", resourceCulture);
            }
        }

        internal static string HumiliationDescription {
            get {
                return ResourceManager.GetString("HumiliationDescription", resourceCulture);
            }
        }

        internal static string ThreeGoalsInARowName {
            get {
                return ResourceManager.GetString("ThreeGoalsInARowName", resourceCulture);
            }
        }

        internal static string ThreeGoalsInARowDescription {
            get {
                return ResourceManager.GetString("ThreeGoalsInARowDescription", resourceCulture);
            }
        }

        internal static string WeHadItAllAlongName {
            get {
                return ResourceManager.GetString("WeHadItAllAlongName", resourceCulture);
            }
        }

        internal static string WeHadItAllAlongDescription {
            get {
                return ResourceManager.GetString("WeHadItAllAlongDescription", resourceCulture);
            }
        }

        internal static string MakeItLastName {
            get {
                return ResourceManager.GetString("MakeItLastName", resourceCulture);
            }
        }

        internal static string MakeItLastDescription {
            get {
                return ResourceManager.GetString("MakeItLastDescription", resourceCulture);
            }
        }

        internal static string NoIWinName {
            get {
                return ResourceManager.GetString("NoIWinName", resourceCulture);
            }
        }

        internal static string NoIWinDescription {
            get {
                return ResourceManager.GetString("NoIWinDescription", resourceCulture);
            }
        }

        internal static string ItsMyBallName {
            get {
                return ResourceManager.GetString("ItsMyBallName", resourceCulture);
            }
        }

        internal static string ItsMyBallDescription {
            get {
                return ResourceManager.GetString("ItsMyBallDescription", resourceCulture);
            }
        }

        internal static string BoyAndBallName {
            get {
                return ResourceManager.GetString("BoyAndBallName", resourceCulture);
            }
        }

        internal static string BoyAndBallDescription {
            get {
                return ResourceManager.GetString("BoyAndBallDescription", resourceCulture);
            }
        }

        internal static string RugbyName {
            get {
                return ResourceManager.GetString("RugbyName", resourceCulture);
            }
        }

        internal static string RugbyDescription {
            get {
                return ResourceManager.GetString("RugbyDescription", resourceCulture);
            }
        }

        internal static string RevengeName {
            get {
                return ResourceManager.GetString("RevengeName", resourceCulture);
            }
        }

        internal static string RevengeDescription {
            get {
                return ResourceManager.GetString("RevengeDescription", resourceCulture);
            }
        }

        internal static string DoubleKillName {
            get {
                return ResourceManager.GetString("DoubleKillName", resourceCulture);
            }
        }

        internal static string DoubleKillDescription {
            get {
                return ResourceManager.GetString("DoubleKillDescription", resourceCulture);
            }
        }

        internal static string TripleKillName {
            get {
                return ResourceManager.GetString("TripleKillName", resourceCulture);
            }
        }

        internal static string TripleKillDescription {
            get {
                return ResourceManager.GetString("TripleKillDescription", resourceCulture);
            }
        }

        internal static string BloodBathName {
            get {
                return ResourceManager.GetString("BloodBathName", resourceCulture);
            }
        }

        internal static string BloodBathDescription {
            get {
                return ResourceManager.GetString("BloodBathDescription", resourceCulture);
            }
        }

        internal static string BossKillerName {
            get {
                return ResourceManager.GetString("BossKillerName", resourceCulture);
            }
        }

        internal static string BossKillerDescription {
            get {
                return ResourceManager.GetString("BossKillerDescription", resourceCulture);
            }
        }

        internal static string SuicideBombName {
            get {
                return ResourceManager.GetString("SuicideBombName", resourceCulture);
            }
        }

        internal static string SuicideBombDescription {
            get {
                return ResourceManager.GetString("SuicideBombDescription", resourceCulture);
            }
        }

        internal static string ImmortalName {
            get {
                return ResourceManager.GetString("ImmortalName", resourceCulture);
            }
        }

        internal static string ImmortalDescription {
            get {
                return ResourceManager.GetString("ImmortalDescription", resourceCulture);
            }
        }

        internal static string CantStopName {
            get {
                return ResourceManager.GetString("CantStopName", resourceCulture);
            }
        }

        internal static string CantStopDescription {
            get {
                return ResourceManager.GetString("CantStopDescription", resourceCulture);
            }
        }

        internal static string RavenousName {
            get {
                return ResourceManager.GetString("RavenousName", resourceCulture);
            }
        }

        internal static string RavenousDescription {
            get {
                return ResourceManager.GetString("RavenousDescription", resourceCulture);
            }
        }

        internal static string SelfishEaterName {
            get {
                return ResourceManager.GetString("SelfishEaterName", resourceCulture);
            }
        }

        internal static string SelfishEaterDescription {
            get {
                return ResourceManager.GetString("SelfishEaterDescription", resourceCulture);
            }
        }

        internal static string NoPacmanName {
            get {
                return ResourceManager.GetString("NoPacmanName", resourceCulture);
            }
        }

        internal static string NoPacmanDescription {
            get {
                return ResourceManager.GetString("NoPacmanDescription", resourceCulture);
            }
        }

        internal static string DoingItWrongName {
            get {
                return ResourceManager.GetString("DoingItWrongName", resourceCulture);
            }
        }

        internal static string DoingItWrongDescription {
            get {
                return ResourceManager.GetString("DoingItWrongDescription", resourceCulture);
            }
        }

        internal static string CollectorName {
            get {
                return ResourceManager.GetString("CollectorName", resourceCulture);
            }
        }

        internal static string CollectorDescription {
            get {
                return ResourceManager.GetString("CollectorDescription", resourceCulture);
            }
        }

        internal static string SpeedRunName {
            get {
                return ResourceManager.GetString("SpeedRunName", resourceCulture);
            }
        }

        internal static string SpeedRunDescription {
            get {
                return ResourceManager.GetString("SpeedRunDescription", resourceCulture);
            }
        }

        internal static string FastLearnerName {
            get {
                return ResourceManager.GetString("FastLearnerName", resourceCulture);
            }
        }

        internal static string FastLearnerDescription {
            get {
                return ResourceManager.GetString("FastLearnerDescription", resourceCulture);
            }
        }

        internal static string OldSchoolExitName {
            get {
                return ResourceManager.GetString("OldSchoolExitName", resourceCulture);
            }
        }

        internal static string OldSchoolExitDescription {
            get {
                return ResourceManager.GetString("OldSchoolExitDescription", resourceCulture);
            }
        }

        internal static string SafetyFirstName {
            get {
                return ResourceManager.GetString("SafetyFirstName", resourceCulture);
            }
        }

        internal static string SafetyFirstDescription {
            get {
                return ResourceManager.GetString("SafetyFirstDescription", resourceCulture);
            }
        }

        internal static string ThroughTheRoofName {
            get {
                return ResourceManager.GetString("ThroughTheRoofName", resourceCulture);
            }
        }

        internal static string ThroughTheRoofDescription {
            get {
                return ResourceManager.GetString("ThroughTheRoofDescription", resourceCulture);
            }
        }

        internal static string DeepCleaningName {
            get {
                return ResourceManager.GetString("DeepCleaningName", resourceCulture);
            }
        }

        internal static string DeepCleaningDescription {
            get {
                return ResourceManager.GetString("DeepCleaningDescription", resourceCulture);
            }
        }

        internal static string SurvivalInstinctName {
            get {
                return ResourceManager.GetString("SurvivalInstinctName", resourceCulture);
            }
        }

        internal static string SurvivalInstinctDescription {
            get {
                return ResourceManager.GetString("SurvivalInstinctDescription", resourceCulture);
            }
        }

        internal static string TakeAShortcutName {
            get {
                return ResourceManager.GetString("TakeAShortcutName", resourceCulture);
            }
        }

        internal static string TakeAShortcutDescription {
            get {
                return ResourceManager.GetString("TakeAShortcutDescription", resourceCulture);
            }
        }

        internal static string FullDarkNoStarsName {
            get {
                return ResourceManager.GetString("FullDarkNoStarsName", resourceCulture);
            }
        }

        internal static string FullDarkNoStarsDescription {
            get {
                return ResourceManager.GetString("FullDarkNoStarsDescription", resourceCulture);
            }
        }

        internal static string GiftFromAboveName {
            get {
                return ResourceManager.GetString("GiftFromAboveName", resourceCulture);
            }
        }

        internal static string GiftFromAboveDescription {
            get {
                return ResourceManager.GetString("GiftFromAboveDescription", resourceCulture);
            }
        }

        internal static string AlternateEndingName {
            get {
                return ResourceManager.GetString("AlternateEndingName", resourceCulture);
            }
        }

        internal static string AlternateEndingDescription {
            get {
                return ResourceManager.GetString("AlternateEndingDescription", resourceCulture);
            }
        }

        internal static string GetOutHereName {
            get {
                return ResourceManager.GetString("GetOutHereName", resourceCulture);
            }
        }

        internal static string GetOutHereDescription {
            get {
                return ResourceManager.GetString("GetOutHereDescription", resourceCulture);
            }
        }

        internal static string WaterCoolingName {
            get {
                return ResourceManager.GetString("WaterCoolingName", resourceCulture);
            }
        }

        internal static string WaterCoolingDescription {
            get {
                return ResourceManager.GetString("WaterCoolingDescription", resourceCulture);
            }
        }

        internal static string MessageFromAboveName {
            get {
                return ResourceManager.GetString("MessageFromAboveName", resourceCulture);
            }
        }

        internal static string MessageFromAboveDescription {
            get {
                return ResourceManager.GetString("MessageFromAboveDescription", resourceCulture);
            }
        }

        internal static string GreenSubmarineName {
            get {
                return ResourceManager.GetString("GreenSubmarineName", resourceCulture);
            }
        }

        internal static string GreenSubmarineDescription {
            get {
                return ResourceManager.GetString("GreenSubmarineDescription", resourceCulture);
            }
        }
    }
}
