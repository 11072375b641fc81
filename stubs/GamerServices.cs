// Stand-in for XNA's Xbox LIVE gamer services (Microsoft.Xna.Framework.GamerServices), which
// MonoGame does not have: nobody is signed in, the game is a trial (unpaid), and the guide
// shows nothing. Only a test may sign a gamer in or mark the game bought.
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
        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Does nothing here, whereas XNA's Guide.ShowSignIn opens the sign-in panes and makes
        /// IsVisible true.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; }
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get; internal set; }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public class SignedInGamerCollection
    {
        SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex player]
        {
            get { return gamers[(int)player]; }
            internal set { gamers[(int)player] = value; }
        }
    }
}
