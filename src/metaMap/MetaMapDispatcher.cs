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
        // The meta camera turned or zoomed.
        public OnEvent OnPan;
        public OnEvent OnZoom;
        // The view crossed a detail threshold: world <-> zones <-> one sector.
        public OnEvent OnWorldToZone;
        public OnEvent OnZoneToWorld;
        public OnEvent OnZoneToSector;
        public OnEvent OnSectorToZone;
        // A popup of options opens over the selected sector.
        public OnEvent OnSectorOptions;
        public MetaMapDispatcher() { }

        public static void sectorOptions()
        {
            if (Instance != null && Instance.OnSectorOptions != null)
            {
                Instance.OnSectorOptions();
            }
        }
    }
}
