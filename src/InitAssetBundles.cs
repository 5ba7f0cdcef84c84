/*
 * Downloads every asset bundle listed in the config's assets section over two parallel streams and
 * reports progress to the title progress bar. Perform turns each config entry into a queue of URLs
 * and starts one download per stream. Each onDownloadComplete callback records the result,
 * relabels its stream with the next queued name and starts that download on the same stream. The
 * per-stream label array also serves as the completion test: once the queue is empty and every
 * label is blank, loadComplete either shows a fatal listing the failed bundles or sets
 * AssetBundles.ready and completes the job.
 */
using System.Collections.Generic;
using UnityEngine;
using assets;
using utils;

public class InitAssetBundles : BatchJob
{
    /// <summary>
    /// Unity's Caching.expirationDelay counts seconds, so 5184000 keeps cached bundles for 60 days.
    /// </summary>
    private const int TTL = 5184000;

    public delegate void onProgress(int streamIndex);
    
    /// <summary>
    /// Number of concurrent downloads; it sizes both per-stream arrays and bounds the stream
    /// indices passed to OnProgress.
    /// </summary>
    public const int NUM_STREAMS = 2;
    
    public onProgress OnProgress;
    
    /// <summary>
    /// Queue of URLs not yet started; a stream removes the head when it picks up that URL.
    /// </summary>
    private List<string> m_urls;
    
    /// <summary>
    /// Maps a bundle name to its error text for downloads that returned no bundle; a repeated name
    /// keeps the last error.
    /// </summary>
    private Dictionary<string, string> m_loadFailures;

    /// <summary>
    /// Name of the last bundle finished on each stream, indexed by stream.
    /// </summary>
    private string[] m_bundleLoaded;

    /// <summary>
    /// Name of the bundle each stream is loading now, or empty when that stream is idle; complete()
    /// reads only this.
    /// </summary>
    private string[] m_segmentsLoading;

    private int m_bundleCount;

    private int m_bundlesLoaded;
    
    /// <summary>
    /// Per-stream callback state; each stream reuses one instance for every download it runs, and
    /// only Url is replaced between downloads.
    /// </summary>
    public class StreamData
    {
        public string Url;
        
        public string Error;
        
        public int Index;
        
        public StreamData(string url, int index)
        {
            Url = url;
            Index = index;
        }    
    }
    
    /// <summary>
    /// logProgress is assigned first, so a caller's handler is appended and runs after it on every
    /// progress call.
    /// </summary>
    public InitAssetBundles(onProgress progressHandler=null)
    {
        AddDependency(typeof(InitConfig));
            
        m_loadFailures = new Dictionary<string, string>();

        AssetBundles.ready = false;

        OnProgress = logProgress;
        
        if (progressHandler != null)
        {
            OnProgress += progressHandler;
        }
    }

    public int bundlesLoaded
    {
        get { return m_bundlesLoaded; }
    }

    public int bundlesTotal
    {
        get { return m_bundleCount; }
    }

    public override void Perform()
    {
        m_bundleLoaded = new string[NUM_STREAMS];

        m_segmentsLoading = new string[NUM_STREAMS];

        for (int i = 0; i < NUM_STREAMS; ++i)
        {
            // Starting every label empty lets complete() succeed when there are fewer bundles than
            // streams: with one bundle, stream 1 never starts and stays empty.
            m_segmentsLoading[i] = string.Empty;
        }

        m_urls = new List<string>();
        
        Caching.expirationDelay = TTL;

        if (ConfigManager.config.ContainsKey("assets"))
        {
            // m_bundleCount stays 0 when the config has no assets key, which sends Perform
            // straight to loadComplete.
            m_bundleCount = ConfigManager.Assets.Count;
            
            title.ProgressBar.SegmentCount += m_bundleCount;
            
            foreach (KeyValuePair<string, object> assetData in ConfigManager.Assets)
            {
                m_urls.Add(assets.AssetBundles.getURL(assetData.Key, assetData.Value.ToString()));
            }
        }
        
        if (m_bundleCount > 0)
        {
            // Starts at most NUM_STREAMS downloads; the queue check stops early when there are
            // fewer bundles than streams.
            for (int i = 0; i < NUM_STREAMS && m_urls.Count > 0; ++i)
            {
                string url = m_urls[0];

                m_urls.RemoveAt(0);

                updateSegmentsLoading(i, url);
                
                // load assets for 2 streams.
                AssetDownloadModule.Load(url, onDownloadComplete, new StreamData(url, i));

                OnProgress(i);
            }
        }
        else
        {
            loadComplete();
        }
    }

    private void onDownloadComplete(AssetBundle bundle, object userData)
    {
        StreamData data = userData as StreamData;
        
        int index = data.Index;
            
        string url = data.Url;

        // Same derivation as convertToName: the text after the last '/' up to the first '.'.
        m_bundleLoaded[index] = url.Substring(url.LastIndexOf("/") + 1);
        
        m_bundleLoaded[index] = m_bundleLoaded[index].Substring(0, m_bundleLoaded[index].IndexOf("."));

        // Counts every finished download, failed or not, so bundlesLoaded reaches bundlesTotal at
        // the end.
        m_bundlesLoaded += 1;
        
        if (bundle == null)
        {
            if (data.Error != null)
            {
                m_loadFailures[m_bundleLoaded[index]] = data.Error;
            }
        }
        else
        {
            string name = m_bundleLoaded[index];
             
            if (assets.AssetBundles.transient(name))
            {
                // Transient bundles are unloaded at once; Unload(false) drops the bundle's own
                // data but keeps any objects already loaded from it.
                bundle.Unload(false);
            }
        }

        title.ProgressBar.SegmentLoading = null;

        // check if we left off with another url to download.
        if (m_urls.Count > 0)
        {
            // The label changes before the next URL is dequeued, so it already names the download
            // about to start; null marks this stream idle.
            updateSegmentsLoading(index, m_urls[0]); 
        }
        else
        {
            updateSegmentsLoading(index, null);
        }

        // indicate a file has download.
        title.ProgressBar.segmentComplete(index);
        
        OnProgress(index);
        
        if (m_urls.Count > 0)
        {
            data.Url = m_urls[0];
            
            m_urls.RemoveAt(0);
            
            AssetDownloadModule.Load(data.Url, onDownloadComplete, data);
        }
        else
        {
            // With three bundles a, b and c, stream 0 takes a and stream 1 takes b. When a
            // finishes, stream 0 takes c. When b finishes the queue is empty, but stream 0 still
            // shows c, so complete() is false. When c finishes, both labels are empty and
            // loadComplete runs once.
            if (complete())
            {
                loadComplete();
            }
        }
    }

    private string convertToName(string url)
    {
        url = url.Substring(url.LastIndexOf("/") + 1);

        return url.Substring(0, url.IndexOf("."));
    }
    
    /// <summary>
    /// Rebuilds the shared progress-bar label from all stream labels joined by '/'. Labels a and b
    /// show as "a/b", and an idle stream 0 beside c shows just "c".
    /// </summary>
    private void updateSegmentsLoading(int index, string url)
    {
        m_segmentsLoading[index] = url == null ? string.Empty : convertToName(url); 

        title.ProgressBar.SegmentLoading = string.Empty;

        for (int i = 0; i < NUM_STREAMS; ++i)
        {
            if (title.ProgressBar.SegmentLoading != string.Empty)
            {
                title.ProgressBar.SegmentLoading += "/";
            }
                
            title.ProgressBar.SegmentLoading += m_segmentsLoading[i];
        }
    }
    
    /// <summary>
    /// True only when no stream has a bundle in flight.
    /// </summary>
    private bool complete()
    {
        for (int i = 0; i < NUM_STREAMS; ++i)
        {
            if (m_segmentsLoading[i] != string.Empty)
            {
                return false;
            }
        }

        return true;
    }

    private void logProgress(int streamIndex)
    {
        if (m_bundleLoaded[streamIndex] != null)
        {
        }

        if (title.ProgressBar.SegmentLoading != null)
        {
        }
    }
    
    private void loadComplete()
    {
        // On any failure the job shows a fatal with one "name: error" line per bundle and never
        // calls OnComplete, so AssetBundles.ready stays false.
        if (m_loadFailures.Count > 0)
        {
            StatsManager.init_failed(GetType().Name);

            string bundles = string.Empty;
            
            foreach (KeyValuePair<string, string> kvp in m_loadFailures)
            {
                bundles += kvp.Key;
                bundles += ": ";
                bundles += kvp.Value;
                bundles += "\n";
            }
            
            UI.Fatals.AssetBundleFailure(bundles.Trim());
        }
        else
        {
            AssetBundles.ready = true;

            OnComplete();
        }
    }
}
