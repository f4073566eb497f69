// Plain stand-in for XNA's Xbox Guide (trial licence, marketplace, sign-in and message boxes): the game runs as an unpaid trial,
// nothing can be bought or signed into, and a message box is dismissed at once. Only a test's own call may set SimulateTrialMode.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // As in XNA: the trial answer can only be simulated by the program itself; nothing else lifts it.
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex _player)
        {
        }

        public static void ShowSignIn(int _iPaneCount, bool _bOnlineOnly)
        {
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex _player, string _strTitle, string _strText, IEnumerable<string> _buttons,
            int _iFocusButton, MessageBoxIcon _icon, AsyncCallback _callback, object _state)
        {
            return CompleteAtOnce(_callback, _state);
        }

        // The box was dismissed: no button chosen
        public static int? EndShowMessageBox(IAsyncResult _result)
        {
            return null;
        }

        internal static IAsyncResult CompleteAtOnce(AsyncCallback _callback, object _state)
        {
            TaskCompletionSource<object> completion = new TaskCompletionSource<object>(_state);
            completion.SetResult(null);
            if (_callback != null)
            {
                _callback(completion.Task);
            }
            return completion.Task;
        }
    }

    public enum MessageBoxIcon
    {
        Error
    }
}
