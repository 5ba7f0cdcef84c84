using System.Collections.Generic;

namespace title
{
    /// <summary>
    /// The progress of the start-up across its loading segments: the manifest, the config and the
    /// localisation (one each), then each asset bundle (InitAssetBundles adds their count). A segment
    /// counts once done; a download under way counts for the part of it done.
    /// </summary>
    public static class ProgressBar
    {
        /// <summary>
        /// InitManifest, InitConfig and InitLocalizer: one segment each.
        /// </summary>
        public const int INIT_SEGMENTS = 3;

        public static int SegmentCount = INIT_SEGMENTS;

        /// <summary>
        /// What is loading now, shown under the bar; null when nothing is named.
        /// </summary>
        public static string SegmentLoading = null;

        private static int s_segmentsComplete = 0;
        private static Dictionary<object, float> s_downloads = new Dictionary<object, float>();

        /// <summary>
        /// One segment is done; index is the download stream that finished it (0 outside the downloads).
        /// </summary>
        public static void segmentComplete(int index)
        {
            s_segmentsComplete++;
            // The finished download must not count twice: the parts under way count again from
            // each stream's next report.
            s_downloads.Clear();
        }

        /// <summary>
        /// The part (0..1) done of the download that userData (its stream) stands for.
        /// </summary>
        public static void onProgress(float progress, object userData)
        {
            if (userData != null)
            {
                s_downloads[userData] = progress;
            }
        }

        /// <summary>
        /// Back to the start, for a restart of the client.
        /// </summary>
        public static void reset()
        {
            SegmentCount = INIT_SEGMENTS;
            SegmentLoading = null;
            s_segmentsComplete = 0;
            s_downloads.Clear();
        }

        /// <summary>
        /// 0..1 across all the segments.
        /// </summary>
        public static float Progress
        {
            get
            {
                if (SegmentCount <= 0)
                {
                    return 0f;
                }
                float done = s_segmentsComplete;
                foreach (float part in s_downloads.Values)
                {
                    done += part;
                }
                return UnityEngine.Mathf.Clamp01(done / SegmentCount);
            }
        }
    }
}
