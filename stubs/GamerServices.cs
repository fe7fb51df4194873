/*
 * Stand-in for XNA's Microsoft.Xna.Framework.GamerServices, the sign-in and marketplace service,
 * which MonoGame does not have and which is not rebuilt here. It holds only the members that
 * GamerServicesManager calls: the game always runs as a trial, a marketplace visit never buys,
 * and every local player is signed in with a profile that is not a guest.
 */
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        private static bool trialmode = true;

        public static bool IsTrialMode
        {
            get { return trialmode; }
        }

        /// <summary>
        /// There is no marketplace to show, so nothing is bought and the trial stays.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedingamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedingamers; }
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        public bool IsGuest
        {
            get { return false; }
        }
    }

    public sealed class SignedInGamerCollection
    {
        private readonly SignedInGamer localgamer = new SignedInGamer();

        public SignedInGamer this[PlayerIndex index]
        {
            get { return localgamer; }
        }
    }
}
