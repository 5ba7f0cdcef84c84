namespace metaMap
{
    /// <summary>
    /// The meta map's hook for its events; the meta map scene sets Instance while it is open.
    /// </summary>
    public class MetaMapDispatcher
    {
        public static MetaMapDispatcher Instance = null;
        public delegate void OnEvent();
        public OnEvent OnSelectedEnded;
        public MetaMapDispatcher() { }
    }
}
