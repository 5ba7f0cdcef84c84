/*
 * Enumerates news categories, with None at zero so it is the default value.
 */
namespace world {
    public enum NewsCategory {
        None,
        NewBuilding,
        MoreOfABuilding,
        NewRigComponent,
        NewInventoryItem,
    }
}
