// Plain stand-in for XNA's Xbox gamer profiles: nobody is ever signed in, so every SignedInGamers entry is null
// and the SignedIn / SignedOut events never fire.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection sSignedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return sSignedInGamers; }
        }

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamerCollection
    {
        internal SignedInGamerCollection()
        {
        }

        public SignedInGamer this[PlayerIndex _index]
        {
            get { return null; }
        }
    }

    public class SignedInGamer : Gamer
    {
        // No gamer can sign in here, so none is ever created
        private SignedInGamer()
        {
        }

        public static event EventHandler<SignedInEventArgs> SignedIn
        {
            // Handlers added to SignedIn or SignedOut are dropped and never called, unlike XNA,
            // which raises these events when a gamer signs in or out.
            add { }
            remove { }
        }

        public static event EventHandler<SignedOutEventArgs> SignedOut
        {
            add { }
            remove { }
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public IAsyncResult BeginGetProfile(AsyncCallback _callback, object _state)
        {
            return Guide.CompleteAtOnce(_callback, _state);
        }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public class GamerProfile
    {
        public Stream GetGamerPicture()
        {
            return Stream.Null;
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerPrivilegeException : Exception
    {
    }
}
