/*
 * Names every achievement in an enum and groups the achievements under game-mode labels in
 * AchievementList. The static constructor fills that list once, before the class is first used.
 * The groups are Smashball (9), Deathmatch (8), Spot (4) and Campaign (12), added in that order,
 * and anything that walks the list sees them in that order.
 */
using System.Collections.Generic;


namespace stenciL
{
    public static class Achievements
    {
        /// <summary>
        /// Members take int values 0, 1, 2 and so on in declaration order, so inserting or
        /// reordering members shifts those values wherever they are stored or compared as numbers.
        /// </summary>
        public enum Achievement
        {
            Retribution,
            Humiliation,
            ThreeGoalsInARow,
            WeHadItAllAlong,
            MakeItLast,
            NoIWin,
            ItsMyBall,
            BoyAndBall,
            Rugby,
            Revenge,
            DoubleKill,
            TripleKill,
            BloodBath,
            BossKiller,
            SuicideBomb,
            Immortal,
            CantStop,
            Ravenous,
            SelfishEater,
            NoPacman,
            DoingItWrong,
            Collector,
            SpeedRun,
            FastLearner,
            OldSchoolExit,
            SafetyFirst,
            ThroughTheRoof,
            DeepCleaning,
            SurvivalInstinct,
            TakeAShortcut,
            FullDarkNoStars,
            GiftFromAbove,
            AlternateEnding,
            GetOutHere,
            WaterCooling,
            MessageFromAbove,
            GreenSubmarine,
        }

        /// <summary>
        /// A list of pairs rather than a dictionary keeps the groups in insertion order. It is a
        /// public writable static field, so other code can change or replace it after the
        /// constructor runs.
        /// </summary>
        public static List<KeyValuePair<string, List<Achievement>>> AchievementList;

        static Achievements()
        {
            AchievementList = new List<KeyValuePair<string, List<Achievement>>>();

            List<Achievement> laSmashball = new List<Achievement>();
            laSmashball.Add(Achievement.Retribution);
            laSmashball.Add(Achievement.Humiliation);
            laSmashball.Add(Achievement.ThreeGoalsInARow);
            laSmashball.Add(Achievement.WeHadItAllAlong);
            laSmashball.Add(Achievement.MakeItLast);
            laSmashball.Add(Achievement.NoIWin);
            laSmashball.Add(Achievement.ItsMyBall);
            laSmashball.Add(Achievement.BoyAndBall);
            laSmashball.Add(Achievement.Rugby);
            // The label string is what identifies each group, so a lookup by mode must match this
            // text exactly.
            AchievementList.Add(new KeyValuePair<string, List<Achievement>>("Smashball", laSmashball));

            List<Achievement> laDeathmatch = new List<Achievement>();
            laDeathmatch.Add(Achievement.Revenge);
            laDeathmatch.Add(Achievement.DoubleKill);
            laDeathmatch.Add(Achievement.TripleKill);
            laDeathmatch.Add(Achievement.BloodBath);
            laDeathmatch.Add(Achievement.BossKiller);
            laDeathmatch.Add(Achievement.SuicideBomb);
            laDeathmatch.Add(Achievement.Immortal);
            laDeathmatch.Add(Achievement.CantStop);
            AchievementList.Add(new KeyValuePair<string, List<Achievement>>("Deathmatch", laDeathmatch));

            List<Achievement> laSpot = new List<Achievement>();
            laSpot.Add(Achievement.Ravenous);
            laSpot.Add(Achievement.SelfishEater);
            laSpot.Add(Achievement.NoPacman);
            laSpot.Add(Achievement.DoingItWrong);
            AchievementList.Add(new KeyValuePair<string, List<Achievement>>("Spot", laSpot));

            // Order within a group follows the Add calls, not the enum: Collector and SpeedRun are
            // declared before FastLearner but come last in Campaign.
            List<Achievement> laCampaign = new List<Achievement>();
            laCampaign.Add(Achievement.FastLearner);
            laCampaign.Add(Achievement.OldSchoolExit);
            laCampaign.Add(Achievement.SafetyFirst);
            laCampaign.Add(Achievement.ThroughTheRoof);
            laCampaign.Add(Achievement.DeepCleaning);
            laCampaign.Add(Achievement.SurvivalInstinct);
            laCampaign.Add(Achievement.TakeAShortcut);
            laCampaign.Add(Achievement.FullDarkNoStars);
            laCampaign.Add(Achievement.GiftFromAbove);
            laCampaign.Add(Achievement.AlternateEnding);
            laCampaign.Add(Achievement.Collector);
            laCampaign.Add(Achievement.SpeedRun);
            AchievementList.Add(new KeyValuePair<string, List<Achievement>>("Campaign", laCampaign));
        }
    }
}
