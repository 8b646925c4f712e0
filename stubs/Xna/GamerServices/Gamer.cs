// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.GamerServices): Gamer, SignedInGamer and GamerPrivileges as a sign-in stand-in, written from the game's calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player with a gamertag.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>
        {
            new SignedInGamer("Player" + Environment.ProcessId, PlayerIndex.One),
        });

        /// <summary>Creates a gamer with the tag.</summary>
        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>The gamer's name.</summary>
        public string Gamertag { get; }

        /// <summary>Any object the game attaches to this gamer; never sent anywhere.</summary>
        public object Tag { get; set; }

        /// <summary>
        /// The profiles signed in on this machine: one, at PlayerIndex.One, with a gamertag
        /// distinct per process, signed in to the network with online privileges.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        /// <summary>The gamertag.</summary>
        public override string ToString()
        {
            return Gamertag;
        }
    }

    /// <summary>
    /// A profile signed in on this machine.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        /// <summary>The controller this profile plays on.</summary>
        public PlayerIndex PlayerIndex { get; }

        /// <summary>True: signed in to the network.</summary>
        public bool IsSignedInToLive
        {
            get { return true; }
        }

        /// <summary>False: a full profile.</summary>
        public bool IsGuest
        {
            get { return false; }
        }

        /// <summary>What the profile may do.</summary>
        public GamerPrivileges Privileges { get; }

        /// <summary>Raised when a profile signs out; the stand-in's profile never does.</summary>
#pragma warning disable CS0067
        public static event EventHandler<SignedOutEventArgs> SignedOut;
#pragma warning restore CS0067
    }

    /// <summary>
    /// What a profile may do: everything a full online profile may (no purchase ever completes,
    /// since the marketplace does nothing).
    /// </summary>
    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        /// <summary>True: may play online sessions.</summary>
        public bool AllowOnlineSessions
        {
            get { return true; }
        }

        /// <summary>True: may open the marketplace.</summary>
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    /// <summary>Tells which profile signed out.</summary>
    public class SignedOutEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>The profile that signed out.</summary>
        public SignedInGamer Gamer { get; }
    }
}
