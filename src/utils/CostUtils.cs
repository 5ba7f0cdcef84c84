namespace utils
{
    // Costs are int arrays indexed by resource: 0 plasma, 1 credits, 2 influence.
    public class CostUtils
    {
        public const int NUM_RESOURCES = 3;

        // A cost with the same amount of every resource, e.g. createCosts(0) gives {0, 0, 0}.
        public static int[] createCosts(int amount)
        {
            int[] costs = new int[NUM_RESOURCES];
            for (int i = 0; i < costs.Length; ++i)
            {
                costs[i] = amount;
            }
            return costs;
        }

        // How many resources the cost uses: {0, 250, 0} gives 1. A null cost gives 0.
        public static int numCosts(int[] costs)
        {
            int count = 0;
            if (costs != null)
            {
                foreach (int amount in costs)
                {
                    if (amount != 0)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        // The index of the first resource the cost uses, or -1 when it uses none.
        public static int nonZeroIndex(int[] costs)
        {
            if (costs != null)
            {
                for (int i = 0; i < costs.Length; ++i)
                {
                    if (costs[i] != 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
