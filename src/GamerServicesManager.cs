using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Jigsaw
{
    /// <summary>
    /// The game's way into the gamer services: they start with the game, and this answers the
    /// trial state, offers the marketplace to a player and tells whether a player's signed-in
    /// profile is a guest.
    /// </summary>
    public class GamerServicesManager
    {
        public GamerServicesManager(Game game)
        {
            game.Components.Add(new GamerServicesComponent(game));
        }

        public bool IsTrialMode
        {
            get { return Guide.IsTrialMode; }
        }

        public void ShowPurchase(PlayerIndex player)
        {
            Guide.ShowMarketplace(player);
        }

        public bool IsPlayerGuest(PlayerIndex player)
        {
            return Gamer.SignedInGamers[player].IsGuest;
        }
    }
}
