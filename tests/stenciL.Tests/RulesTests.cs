using stenciL;
using Xunit;

namespace stenciL.Tests
{
    public class RulesTests
    {
        [Fact]
        public void RulesStartAtEachRuleDefault()
        {
            RulesDef def = new RulesDef();
            RuleInfo score = new RuleInfo("ScoreLimit", 2);
            score.AddValue(1, "1");
            score.AddValue(3, "3");
            score.AddValue(5, "5");
            def.Add(score);
            def.Add(new RuleInfo("TimeLimit", 0));

            Rules rules = new Rules(def);

            Assert.Equal(2, rules["ScoreLimit"]);
            Assert.Equal(0, rules["TimeLimit"]);
            Assert.Equal(5, score.Values[rules["ScoreLimit"]]);
        }
    }
}
