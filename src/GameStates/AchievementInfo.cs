/*
 * Two plain value types carry achievement data for display. A category holds its name, a
 * ready-made progress string and its list of achievements. Each achievement holds a name, a
 * description and whether it is unlocked.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Box2D.XNA;

using VectorLevel;

using VectorUI;

using NuclearWinter.GameFlow;
using NuclearWinter.Animation;

using stenciL.InGame;
using stenciL.InGame.GameModes;
using stenciL.i18n;

namespace stenciL.GameStates
{
	internal struct AchievementCategoryInfo
	{
		public string                   CategoryName;
		public string                   CategoryProgress;
		public List<AchievementInfo>    Achievements;

		public AchievementCategoryInfo(string _strCategoryName, int _iProgress, int _iTotal, List<AchievementInfo> _lAchievements)
		{
			this.CategoryName = _strCategoryName;
			// Progress is stored only as formatted text, so 3 of 10 becomes "3 / 10" and the raw
			// counts are not kept.
			this.CategoryProgress = string.Format("{0} / {1}", _iProgress, _iTotal);
			this.Achievements = _lAchievements;
		}
	}

	internal struct AchievementInfo
	{
		public string   AchievementName;
		public string   AchievementDescription;
		public bool     Unlocked;

		public AchievementInfo(string _strAchievementName, string _strAchievementDescription, bool _bUnlocked)
		{
			this.AchievementName = _strAchievementName;
			this.AchievementDescription = _strAchievementDescription;
			this.Unlocked = _bUnlocked;
		}
	}
}
