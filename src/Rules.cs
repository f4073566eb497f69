/*
 * Describes selectable game rules and holds a chosen setting for each. A RuleInfo pairs its
 * possible values with display labels at matching positions. Rules maps each key to an index into
 * those values, starting at each rule's default.
 */
using System.Collections.Generic;

namespace stenciL
{
    public struct RuleInfo
    {
        public string Key;
        public int DefaultValueIndex;
        public List<int> Values;
        public List<string> ValueLabels;

        /// <summary>
        /// Values and ValueLabels are kept parallel by AddValue.
        /// </summary>
        public RuleInfo(string _strKey, int _iDefaultValueIndex)
        {
            Key = _strKey;
            DefaultValueIndex = _iDefaultValueIndex;
            Values = new List<int>();
            ValueLabels = new List<string>();
        }

        public void AddValue(int _iValue, string _strLabel)
        {
            Values.Add(_iValue);
            ValueLabels.Add(_strLabel);
        }
    }

    public class RulesDef : List<RuleInfo>
    {
        public RulesDef()
            : base()
        {
        }
    }

    public class Rules : Dictionary<string, int>
    {
        public Rules(RulesDef _def)
            : base()
        {
            foreach (RuleInfo rule in _def)
                this[rule.Key] = rule.DefaultValueIndex;
        }
    }
}
