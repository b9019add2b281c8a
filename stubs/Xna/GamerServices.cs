// Stands in for XNA's Microsoft.Xna.Framework.GamerServices (Xbox Live sign-in, absent from
// MonoGame): the guide never opens and nobody is signed in locally.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsVisible => false;
        public static void ShowSignIn(int paneCount, bool onlineOnly) { }
    }

    public static class GamerServicesDispatcher
    {
        public static void Update() { }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class Gamer
    {
        public static IReadOnlyList<SignedInGamer> SignedInGamers { get; } = new SignedInGamer[0];
        public string Gamertag { get; set; }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; set; }
    }
}
