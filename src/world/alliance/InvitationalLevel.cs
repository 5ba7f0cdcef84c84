/*
 * Four joining levels with explicit values zero through three, free_join being the default.
 */
namespace world.alliance {
    public enum InvitationalLevel {
        free_join = 0,
        apply_invite = 1,
        invite_only = 2,
        closed = 3
    }
}
