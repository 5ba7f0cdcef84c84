/*
 * Caches the promotions the server sends in a lazily created singleton, keyed by promotion id, and
 * answers queries about which ones are active. init replaces the set and fires the one-shot
 * onReady, or schedules retry through ProcessManager when the data is empty. The query methods go
 * through active(), which builds a cached list on first use after init and prunes it on later
 * calls. destroy drops the singleton and onReady, so the next access starts empty.
 */
using utils;
using net;
using System.Collections.Generic;
using System;
using Engine;
using rpc;

namespace Platform
{
  public class PromoManager
  {
    /// <summary>
    /// Delay in seconds passed to ProcessManager.addCallback before retry runs again.
    /// </summary>
    public const int RETRY_INTERVAL_SECONDS = 20;
    public delegate void Callback();
    /// <summary>
    /// Invoked by init or retry and then cleared, so it fires at most once per assignment and must
    /// be set before the promotions arrive.
    /// </summary>
    public static Callback onReady = null;

    private static PromoManager s_instance;
    private static PromoManager instance 
    { 
      get 
      {
        if (s_instance == null)
        {
          s_instance = new PromoManager();
        }

        return s_instance;
      }
    }

    /// <summary>
    /// Maps promotion id to promotion; a later entry with a duplicate id overwrites the earlier
    /// one.
    /// </summary>
    private Dictionary<string, Promotion> m_promotions;
    /// <summary>
    /// Cached result of active(); null means it must be rebuilt from m_promotions, which init
    /// forces.
    /// </summary>
    private List<Promotion> m_active;

    private static Dictionary<string, object> m_overrideparams;
    
    public static void init(List<object> promoData)
    {      
      // Null or empty data keeps the previous promotions and cached active list and only schedules
      // a retry. This path needs ProcessManager.instance to exist.
      if (promoData != null && promoData.Count > 0)
      {
        // Resetting the cache makes the next active() call rebuild from the new promotions.
        instance.m_active = null;
        instance.m_promotions = new Dictionary<string, Promotion>();
        foreach (object obj in promoData)
        {
          Promotion promo = new Promotion(obj as Dictionary<string, object>);
          instance.m_promotions[promo.id] = promo;
        }

        // notifiy callback
        if (onReady != null)
        {
          onReady();
          onReady = null;
        }
      }
      else
      {
        // Failed to pull back any promotions, retry
        ProcessManager.instance.addCallback(RETRY_INTERVAL_SECONDS, retry);
      }
    }

    public static bool isReady
    {
      get
      {
        // True only once init has stored at least one promotion.
        return instance.m_promotions != null && instance.m_promotions.Count > 0;
      }
    }

		public static void setOverideParams(Dictionary<string, object> overrideParams)
		{
			m_overrideparams = overrideParams;
		}

    /// <summary>
    /// Retry method for periodically retrying getting the promotions from the server
    /// </summary>
    /// <param name="param"></param>
    public static void retry(object param)
    {
      ResponsePromise promise = null;
      if (promise == null)
      {
        // notifiy callback
        if (onReady != null)
        {
          onReady();
          onReady = null;
        }

        return;
      }

      promise.onSuccess = (response) =>
      {
        if (response is Dictionary<string, object>)
        {
          Dictionary <string, object> root = (Dictionary <string, object>)response;
          if (root.ContainsKey("promo"))
          {
            List<object> promoData = null;
            if (root["promo"] != null)
            {
              promoData = root["promo"] as List<object>;
            }

            if (promoData != null && promoData.Count > 0)
            {
              init(promoData);
              string abtest = null;
              if (root.ContainsKey("abtest") && root["abtest"] != null)
              {
                abtest = root["abtest"].ToString();
                if (abtest.Length == 0)
                {
                  abtest = null;
                }
              }

              if (abtest != null)
              {
                Dictionary<string, object> attr = new Dictionary<string, object>();
                attr.Add("abtest", abtest);
                StatsManager.user(attr);
              }
              return;
            }
          }
        }

        // Failed to pull back any promotions, retry
        ProcessManager.instance.addCallback(RETRY_INTERVAL_SECONDS, retry);
      };

      promise.onFailure = (int code) =>
      {
        if (code == 200)   // network down - retry
        {
          ProcessManager.instance.addCallback(RETRY_INTERVAL_SECONDS, retry);
        }
        else if (code == 201)
        {
        }
      };
    }

    public static void destroy()
    {
      s_instance = null;
      PromoManager.onReady = null;
    }

    /// <summary>
    /// The first call after init builds the list from every promotion whose active flag is set and
    /// returns it unfiltered. Later calls rebuild a new list from the previous cached one, keeping
    /// promotions that are still active or of ABTest type. A dropped promotion therefore stays out
    /// until init resets the cache. For example, if A and B are active, the first call gives [A,
    /// B]; if B lapses, the next call gives [A], and B is not re-added even if it turns active
    /// again. Callers receive the cached list itself.
    /// </summary>
    public static List<Promotion> active()
    {
      bool cloned = true;
      if (instance.m_active == null)
      {
        if (instance.m_promotions == null || instance.m_promotions.Count <= 0)
        {
          // Returns null rather than an empty list when nothing is loaded, so callers test for
          // null.
          return null;
        }

        instance.m_active = new List<Promotion>();
        foreach (KeyValuePair<string, Promotion> pair in instance.m_promotions)
        {
          if (pair.Value.active)
          { 
            instance.m_active.Add(pair.Value);
          }
        }

        cloned = false;
      }

      if (cloned)
      {
        // clone active list so that it doesn't return promo that's no longer active
        List<Promotion> activeCopy = new List<Promotion>();
        foreach(Promotion iter in instance.m_active)
        {
          if (iter.type == Promotion.EPromoType.ABTest || iter.active)
          {
            activeCopy.Add(iter);
          }
        }
        instance.m_active = activeCopy;
      }

      return instance.m_active;
    }

    public static Promotion get(string id)
    {
      if (instance.m_promotions != null && instance.m_promotions.ContainsKey(id))
      {
        return instance.m_promotions[id];
      }

      return null;
    }

    /// <summary>
    /// Returns the first active promotion, in the list's order, that has a replacement for the
    /// product.
    /// </summary>
    public static Promotion getPromotionForProduct(string productId)
    {
      List<Promotion> list = active();
      if ( list == null ) return null;

      foreach ( Promotion promo in list) 
      {
        if ( promo.getProductReplacement( productId) != null ) return promo;
      }

      return null;
    }

    public static Promotion getNextPromotionWithPopup(bool ignoreCooldown = false)
    {
      List<Promotion> list = active();
      if ( list == null ) return null;
      
      long serverTime = TimeUtils.getServerTime();
      foreach (Promotion c in list)
      {
        // The cooldown is ready when the time since lastTimeShown exceeds popupCooldown, in the
        // units TimeUtils.getServerTime uses. With serverTime 1000, lastTimeShown 900 and
        // popupCooldown 60, 100 > 60, so the promotion qualifies. active is checked again because
        // ABTest promotions stay in the list whether or not they are active.
        bool cooldownReady = (((double)serverTime - c.lastTimeShown) > c.popupCooldown);
        if (c.hasPopup)
        {
          if (cooldownReady || ignoreCooldown)
          {
            if (c.active)
            {
              return c;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Round-robin cursor shared by all callers; destroy does not reset it.
    /// </summary>
    private static int m_gameItemPromoIndex = 0;
    /// <summary>
    /// Candidates are active promotions with a non-empty bundleid parameter, excluding the one
    /// whose id equals ignore.
    /// </summary>
    public static Promotion getNextPromotionWithGameItem(string ignore)
    {
      List<Promotion> list = new List<Promotion>();
      List<Promotion> active = Platform.PromoManager.active();
      if (active != null)
      {
        foreach (Promotion c in active)
        {
          if (c.id != ignore && c.active)
          {
            if (!string.IsNullOrEmpty(c.getCustomParam("bundleid"))) list.Add(c);
          }
        }

        if (list.Count > 0)
        {
          // Taking the cursor modulo the current count keeps it valid when the candidate list
          // shrinks. With 3 candidates and cursor 4, 4 % 3 is 1, so the second candidate is
          // returned and the cursor becomes 2.
          m_gameItemPromoIndex %= list.Count;
          Promotion result = list[m_gameItemPromoIndex];
          ++m_gameItemPromoIndex;
          return result;
        }
      }
      return null;
    }
    
    /// <summary>
    /// Tests if an item is part of content that is currently promoted in the game, such as one in a bundle.
    /// </summary>
    public static bool isItemPromoted(string templateId)
    {
      List<Promotion> list = PromoManager.active();
      if ( list == null ) return false;
      
      foreach (Promotion promo in list)
      {
        if (promo.actionType != Promotion.EPromoActionType.InGameItem) continue; // other promos don't promote items
        
        string bundleId = promo.getCustomParam("bundleid");
        if ( bundleId == null ) continue;
        
        // Scans all bundle templates whose Id equals the bundle id and skips those with null
        // Items.
        foreach ( settings.BundleTemplate bundle in settings.BundleTemplate.Templates)
        {
          if ( bundle.Id == bundleId && bundle.Items != null )
          {
            foreach( string id in bundle.Items )
            {
              // templateId must be non-null, since Equals is called on it.
              if( templateId.Equals( id ) )
              {
                return true;
              }
            }
          }
        }
      }
      
      return false;
    }

    /// <summary>
    /// Reports whether any active in-game-item promotion's bundle contains a skin whose colors,
    /// resolved for the given mech, are alliance colors. Bundle entries missing from
    /// ComponentTemplates, or that are not skins, are skipped.
    /// </summary>
    public static bool isPromotionAllianceSkins(world.Mech mech)
    {
      List<Promotion> list = PromoManager.active();
      if ( list == null ) return false;
      
      foreach ( Promotion promo in list )
      {
        if( promo.actionType != Promotion.EPromoActionType.InGameItem ) continue; // other promos don't promote items
        string bundleId = promo.getCustomParam( "bundleid" );
        if( bundleId == null ) continue;

        foreach( settings.BundleTemplate bundle in settings.BundleTemplate.Templates)
        {
          if( bundle.Id == bundleId && bundle.Items != null )
          {
            foreach( string id in bundle.Items )
            {
              if( !settings.ComponentTemplate.ComponentTemplates.ContainsKey( id ) ) continue;
              settings.ComponentTemplate template = settings.ComponentTemplate.ComponentTemplates[ id ];
              
              if( !(template is settings.SkinTemplate) ) continue;
              settings.SkinTemplate skinTemplate = template as settings.SkinTemplate;
              settings.SkinColors.Template skinColors = settings.SkinColors.Get(skinTemplate.ColorTemplateIDs , mech);

              if( skinColors.isAlliance() )
              {
                return true;
              }
            }
          }
        }
      }
      
      return false;
    }
  }
}
