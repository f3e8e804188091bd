// Stand-in for Xbox LIVE's services (XNA 3.1's Microsoft.Xna.Framework.GamerServices): sign-in,
// trial, marketplace and presence. Nothing can be bought here: the game stays a trial, and only
// a test's own call to Guide.SimulateTrialMode = false turns that off.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>
        /// Starts true in this stub, whereas XNA's SimulateTrialMode defaults to false.
        /// </summary>
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        // The stand-in shows no overlay.
        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide: marketplace offer shown to player " + player + " (nothing can be bought here)");
        }

        /// <summary>
        /// Only logs the request; XNA opens its sign-in panes here, and no gamer is added or
        /// removed.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Guide: sign-in asked for " + paneCount + " pane(s), online only: " + onlineOnly);
        }
    }

    public enum GamerPresenceMode
    {
        None,
        StartingGame,
        AtMenu,
        ConfiguringSettings,
        CustomizingPlayer,
        DifficultyEasy,
        DifficultyMedium,
        DifficultyHard,
        DifficultyExtreme,
        Score,
        GameOver,
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// Always true in this stub; XNA reports the signed-in profile's actual purchase privilege.
        /// </summary>
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }

        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            Presence = new GamerPresence();
        }
    }

    // One local gamer, signed in on PlayerIndex.One.
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly List<SignedInGamer> gamers = new List<SignedInGamer> { new SignedInGamer(PlayerIndex.One) };

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers.Find(g => g.PlayerIndex == index); }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
