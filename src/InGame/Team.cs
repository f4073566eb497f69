/*
 * Pairs a team index with a mutable score that every player on the team shares.
 */
namespace stenciL.InGame
{
	public class Team
	{
		public int Score;

		public Team(int _iTeamIndex, int _iInitialScore)
		{
			TeamIndex = _iTeamIndex;
			Score = _iInitialScore;
		}

		public int TeamIndex { get; private set; }
	}
}
