// Resource ids as the SDK bridge names them; each value is the index in the player's resource
// list (plasma, credit, influence).
public class PlayerProto
{
    public enum EResourceType
    {
        PlasmaId = 0,
        CreditId = 1,
        InfluenceId = 2,
    }
}
