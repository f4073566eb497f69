// Replacement for StringLeakTest written from stenciL's calls: appends an int's decimal digits to a StringBuilder without making a string.
using System.Text;

namespace StringLeakTest
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder Concat(this StringBuilder _strb, int _iValue)
        {
            long lValue = _iValue;
            if (lValue < 0)
            {
                _strb.Append('-');
                lValue = -lValue;
            }

            long lDivisor = 1;
            while (lValue / lDivisor >= 10)
                lDivisor *= 10;

            for (; lDivisor > 0; lDivisor /= 10)
                _strb.Append((char)('0' + (lValue / lDivisor) % 10));

            return _strb;
        }
    }
}
