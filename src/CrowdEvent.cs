/*
 * Names fifteen crowd events, valued 0 to 14 in declared order.
 */
namespace RoboCritters
{
    public enum CrowdEvent
    {
        tank_knocked_down, knocked_down_death, knocked_down_revived, tank_begin_hurl, round_winner, round_draw, nuke_kill, hurl_collide, plane_fucked, winner_whitewash, block_proj, plane_begin_crash, near_miss, missile_hitself, live_again
    }
}
