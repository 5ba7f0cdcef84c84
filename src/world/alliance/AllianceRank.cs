/*
 * Alliance ranks where none is zero and member, vice_leader and leader take one through three.
 */
namespace world.alliance {
    public enum AllianceRank {
        none = 0,
        member,
        vice_leader,
        leader,
    }
}
