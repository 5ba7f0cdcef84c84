namespace utils
{
    // Helpers of the Superweapon studio (SW, as in SWIntro). InitUser imports the name and calls
    // nothing on it.
    public class SWUtils
    {
    }
}
