/*
 * Fetches an image from a URL and hands it to a callback as a Texture2D, keeping a PNG copy on
 * disk so later requests for the same URL skip the network. Load spawns a persistent GameObject
 * carrying this component, and Unity then calls Start, which tries the disk cache first and
 * otherwise starts a WWW download coroutine. Either way the callback gets the uid given to Load,
 * and the GameObject destroys itself after reporting.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Text;
using Object = UnityEngine.Object;

namespace Platform
{
  public class GoogleImageDownloader : MonoBehaviour
  {
    public delegate void onDownloadComplete(
      string uid, 
      Texture2D image
    );

    private string m_uid;
    private string m_url;
    private string m_cachePath;
    private WWW m_www;
    private onDownloadComplete m_onDownloadComplete;

    /// <summary>
    /// Shared by every downloader and created on the first use of CACHE_FILE_PATH.
    /// </summary>
    private static MD5CryptoServiceProvider s_md5 = null;

    public static void Load(
      string uid, 
      string url,
      onDownloadComplete callback
    )
    {
      GameObject obj = new GameObject();
      // Kept across scene loads so a download in flight still reports after a scene change.
      Object.DontDestroyOnLoad(obj);

      GoogleImageDownloader loader = obj.AddComponent<GoogleImageDownloader>();
      loader.m_uid = uid;
      loader.m_url = url;
      loader.m_onDownloadComplete += callback;
    }

    /// <summary>
    /// Unity calls Start after Load has filled the fields. A cache hit reports at once and destroys
    /// the object without touching the network.
    /// </summary>
    void Start()
    {
      Texture2D image = cacheRead();

      if (image == null)
      {
        m_www = new WWW(m_url);
        StartCoroutine(WaitForDownload());
      }
      else
      {
        m_onDownloadComplete(m_uid, image);
        Object.Destroy(gameObject);
      }
    }
    
    private IEnumerator WaitForDownload()
    {
      yield return m_www;

      if (m_www == null || m_www.error != null)
      {
        Logger.Crash("[GoogleImageDownloader] WWW download had an error: " + m_www.error);
        m_onDownloadComplete(m_uid, null);
      }
      else
      {
        cacheWrite(m_www.texture);
        m_onDownloadComplete(m_uid, m_www.texture);
      }

      Object.Destroy(gameObject);
    }

    /// <summary>
    /// Maps the URL to a file name by MD5-hashing its UTF-8 bytes and writing each of the 16 hash
    /// bytes as two lowercase hex digits, which gives a 32-character name. The path is computed
    /// once per instance and shared by cacheRead and cacheWrite.
    /// </summary>
    private string CACHE_FILE_PATH
    { 
      get
      {
        if (m_cachePath == null)
        {
          if (s_md5 == null)
          {
            s_md5 = new MD5CryptoServiceProvider();
          }

          byte[] hash = s_md5.ComputeHash(Encoding.UTF8.GetBytes(m_url));

          StringBuilder sb = new StringBuilder();
          for (int i = 0; i < hash.Length; i++)
          {
            sb.Append(hash[i].ToString("x2"));
          }
          string encoded = sb.ToString();

          m_cachePath = Application.temporaryCachePath + "/gplay_" + encoded + ".png";
        }

        return m_cachePath;
      }
    }

    private void cacheWrite(Texture2D image)
    {
      try
      {
        File.WriteAllBytes(CACHE_FILE_PATH, image.EncodeToPNG());
      }
      catch(Exception e)
      {
        Logger.Exception(e);
      }
    }

    private Texture2D cacheRead()
    {
      if (File.Exists(CACHE_FILE_PATH))
      {
        try
        {
          byte[] buffer = File.ReadAllBytes(CACHE_FILE_PATH);
          // The 1x1 size is only a starting size; LoadImage resizes the texture to the decoded
          // PNG.
          Texture2D image = new Texture2D(1, 1);
          image.LoadImage(buffer);
          return image;
        }
        catch(Exception e)
        {
          Logger.Exception(e);
        }
      }

      return null;
    }
  }
}
