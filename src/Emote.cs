/*
 * Declares three enums for animation states, six emote characters, and the emote kinds Taunt,
 * Scared and Death.
 */
namespace RoboCritters
{
    public enum CurrentAnim { WALK, WALKBACK, IDLE, FLY, FLY_THRUST, FALL, HURL, KNOCKED, ROLLING, PREP_JUMP };


    public enum EmoteCharacterType { Dr_Oinkz, Baaz, protopuzz, Meta_Mouze, ducksworth, Buck_Royale };

    public enum EmoteType { Taunt, Scared, Death };
}
