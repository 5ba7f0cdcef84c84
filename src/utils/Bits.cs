namespace utils
{
    public static class Bits
    {
        // Whether bit index is set in mask (a layer in a culling mask).
        public static bool isSet(int mask, int index)
        {
            return (mask & (1 << index)) != 0;
        }
    }
}
