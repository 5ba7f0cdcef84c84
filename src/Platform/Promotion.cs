/*
 * Builds a promotion from a server-supplied dictionary and answers questions about it: whether it
 * is active by server time, which A/B group it belongs to, which premium products it swaps, and
 * which localized strings, custom parameters and bundle prefab it carries. The constructor does
 * all the parsing once. Later calls mostly read the parsed fields. The exceptions are
 * popupWasShown, which records the display time in memory and in PlayerPrefs under the promotion
 * id, and track, which sends an analytics event. The constructor reads the stored time back, so it
 * survives reloads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace Platform
{
    public class Promotion
    {
        /// <summary>
        /// track lowercases this value into the event's action field, so Click becomes click.
        /// </summary>
        public enum EStatsAction
        {
            Displayed,
            Click,
            Purchase
        }


        /// <summary>
        /// Parsed from promotionType. A missing or unrecognised value leaves the field at its
        /// default, OneTimeEvent.
        /// </summary>
        public enum EPromoType
        {
            OneTimeEvent,
            EventOverTime,
            ABTest
        }


        /// <summary>
        /// Parsed from promotionActionType. A missing or unrecognised value leaves the default,
        /// InGameItem, which also shifts the start time in startTimeActive.
        /// </summary>
        public enum EPromoActionType
        {
            InGameItem,
            PremiumProduct,
            CrossPromotion,
            Custom
        }


        /// <summary>
        /// These keys are looked up in the customParams dictionary through getCustomParam.
        /// getPrefab uses BUNDLE_ID_KEY to choose a bundle template.
        /// </summary>
        public const string BUNDLE_ID_KEY = "bundleid";
        public const string POPUP_LAYOUT_KEY = "popuplayout";
        public const string PERCENT_OFF = "percentoff";

        // possible bundle layouts.
        public const string POPUP_LAYOUT_RIGSKINS = "rigskins";
        public const string POPUP_LAYOUT_DELIVERY_PORT = "delivery_port";
        public const string POPUP_LAYOUT_WEAPONS = "weapons";

        string m_id;
        bool m_hasPopup;
        /// <summary>
        /// Holds the last popup display time as read from PlayerPrefs, where 0 means no stored
        /// entry. popupWasShown updates it.
        /// </summary>
        long m_popupShown;
        /// <summary>
        /// Fixed at 3600, since nothing here changes it. It is exposed only through popupCooldown.
        /// </summary>
        long m_popupCooldown = 3600; // seconds.
        /// <summary>
        /// Stays zero when timing or its start is absent, which active treats as no lower bound.
        /// The same holds for m_endTime and the upper bound.
        /// </summary>
        long m_startTime;
        long m_endTime;
        string m_abTestTrackingParameter;
        string m_abTestGroup;
        EPromoType m_type;
        EPromoActionType m_actionType;
        /// <summary>
        /// Each entry is expected to hold the replaces, shopitemid and params keys, which
        /// getProductReplacement and getProductParams read.
        /// </summary>
        List<Dictionary<string, object>> m_promotedPremiumProducts;
        string m_localizedTitle;
        Dictionary<string, object> m_localizedMessage;
        Dictionary<string, object> m_localizedSplash;
        Dictionary<string, object> m_customParams;


        /// <summary>
        /// The promotionid, hasPopup and abTestTrackingParameter keys are indexed directly, so a
        /// missing one throws. Every other section is optional and is skipped when absent or of the
        /// wrong type.
        /// </summary>
        public Promotion(Dictionary<string, object> data)
        {
            m_id = data["promotionid"] as string;
            m_hasPopup = bool.Parse(data["hasPopup"].ToString());
            m_abTestTrackingParameter = data["abTestTrackingParameter"] as string;

            // PlayerPrefs returns 0 for an unknown key, so a promotion that was never shown reads
            // as shown at time 0.
            m_popupShown = PlayerPrefs.GetInt(m_id);

            if (!string.IsNullOrEmpty(m_abTestTrackingParameter) && !string.IsNullOrEmpty(m_id))
            {
                if (m_abTestTrackingParameter.Length > m_id.Length)
                {
                    // The group is the part after the id and one separator character. For example,
                    // id summer with parameter summer_b gives b. A parameter only one character
                    // longer, such as summer_, gives an empty group.
                    m_abTestGroup = m_abTestTrackingParameter.Substring(m_id.Length + 1);
                }
                else
                {
                    // Invalid parameter that doesnt end with _grouphere
                    m_abTestGroup = m_id;
                }
            }

            // Timing can be null (or properties within can be null)
            // in case of permanent promotions
            if (data.ContainsKey ("timing"))
            {
                Dictionary<string, object> timing = data ["timing"] as Dictionary<string, object>;

                if (timing != null && timing.ContainsKey ("start") && timing ["start"] != null)
                {
                    // Values arrive as objects, so they are parsed through their string form. A
                    // non-numeric value throws FormatException.
                    m_startTime = long.Parse(timing["start"].ToString());
                }

                if (timing != null && timing.ContainsKey ("end") && timing ["end"] != null)
                {
                    m_endTime = long.Parse(timing["end"].ToString());
                }
            }
            
            if (data.ContainsKey ("promotionType"))
            {
                switch (data ["promotionType"].ToString ())
                {
                case "onetime_event":
                    m_type = EPromoType.OneTimeEvent;
                    break;
                case "event_over_time":
                    m_type = EPromoType.EventOverTime;
                    break;
                case "abtest":
                    m_type = EPromoType.ABTest;
                    break;
                }
            }
            
            if (data.ContainsKey ("promotionActionType"))
            {
                switch (data ["promotionActionType"].ToString ())
                {
                case "ingameitem":
                    m_actionType = EPromoActionType.InGameItem;
                    break;
                case "premiumproduct":
                    m_actionType = EPromoActionType.PremiumProduct;
                    break;
                case "crosspromotion":
                    m_actionType = EPromoActionType.CrossPromotion;
                    break;
                case "custom":
                    m_actionType = EPromoActionType.Custom;
                    break;
                }
            }
            
            // Non-dictionary items in the list are dropped. When the key is missing or not a list,
            // the field stays null and both product lookups return null.
            if (data.ContainsKey ("promotedPremiumProducts") && data ["promotedPremiumProducts"] is List<object>)
            {
                m_promotedPremiumProducts = new List<Dictionary<string, object>> ();
                
                List<object> products = data ["promotedPremiumProducts"] as List<object>;
                foreach (var p in products)
                {
                    if (p is Dictionary<string, object>)
                    {
                        m_promotedPremiumProducts.Add (p as Dictionary<string, object>);
                    }
                }
            }
            
            if (data.ContainsKey ("localized") && data ["localized"] is Dictionary<string, object>)
            {
                Dictionary<string, object> localized = data ["localized"] as Dictionary<string, object>;
                
                if (localized.ContainsKey ("title") && localized ["title"] != null)
                {
                    m_localizedTitle = localized ["title"].ToString ();
                }
                
                if (localized.ContainsKey ("message") && localized ["message"] != null)
                {
                    // The as cast leaves the field null when message is not a dictionary, so
                    // getLocalizedMessage then returns null for every key.
                    m_localizedMessage = localized ["message"] as Dictionary<string, object>;
                }
                
                if (localized.ContainsKey ("splash") && localized ["splash"] != null)
                {
                    m_localizedSplash = localized ["splash"] as Dictionary<string, object>;
                }
            }
            
            if (data.ContainsKey ("customParams") && data ["customParams"] is Dictionary<string, object>)
            {
                m_customParams = data ["customParams"] as Dictionary<string, object>;
            }
        }


        // Not the same as ab test group name
        public string id
        {
            get
            {
                return m_id;
            }
        }
        

        public bool hasPopup
        {
            get
            {
                return m_hasPopup;
            }
        }
        

        public long lastTimeShown
        {
            get
            {
                return m_popupShown;
            }

        }
        
        
        /// <summary>
        /// True unless a set start has not been reached or a set end has passed. The end check is
        /// strict, so now equal to m_endTime still counts as active. For example, start 0 and end
        /// 2000 give true at 2000 and false at 2001.
        /// </summary>
        public bool active
        {
            get
            {
                long now = TimeUtils.getServerTime();
                
                if (m_startTime > 0 && !startTimeActive(now))
                {
                    return false;
                }
                
                if (m_endTime > 0 && now > m_endTime)
                {
                    return false;
                }
                
                return true;
            }
        }


        public long startTime
        {
            get
            {
                return m_startTime;
            }
        }


        public long endTime
        {
            get
            {
                return m_endTime;
            }
        }


        public string abTestTrackingParameter
        {
            get
            {
                return m_abTestTrackingParameter;
            }
        }


        public string abTestGroup
        {
            get
            {
                return m_abTestGroup;
            }
        }


        public EPromoType type
        {
            get
            {
                return m_type;
            }
        }


        public EPromoActionType actionType
        {
            get
            {
                return m_actionType;
            }
        }


        public long popupCooldown
        {
            get
            {
                return m_popupCooldown;
            }
        }
        
        
        public string getLocalizedTitle()
        {
            return m_localizedTitle;
        }


        public string getLocalizedMessage(string key)
        {
            return getValue(key, m_localizedMessage);
        }


        public string getLocalizedSplash(string key)
        {
            return getValue(key, m_localizedSplash);
        }


        public string getCustomParam(string key)
        {
            return getValue(key, m_customParams);
        }


        /// <summary>
        /// Shared lookup for the localized and custom dictionaries. Returns the value's string
        /// form, or null when the dictionary was never set or lacks the key.
        /// </summary>
        string getValue(string key, Dictionary<string, object> dict)
        {
            if (dict != null && dict.ContainsKey(key))
            {
                return dict[key].ToString();
            }
            
            return null;
        }


        /// <summary>
        /// In-game item promotions begin 10 units of server time early. With start 1000, now 992 is
        /// active for InGameItem because start becomes 990, but it is not active for other action
        /// types.
        /// </summary>
        bool startTimeActive(long now)
        {
            long start = m_startTime;

            if (m_actionType == EPromoActionType.InGameItem)
            {
                start -= 10;
            }

            if (now >= start)
            {
                return true;
            }
            
            return false;
        }
        
        
        /// <summary>
        /// Returns the shopitemid of the first entry whose replaces value equals productId.
        /// PurchaseManager.applyPromotions uses this to swap product ids and takes the first active
        /// promotion that yields a replacement.
        /// </summary>
        public string getProductReplacement(string productId)
        {
            if (m_promotedPremiumProducts != null && m_promotedPremiumProducts.Count > 0)
            {
                foreach (var p in m_promotedPremiumProducts)
                {
                    if (p["replaces"].ToString() == productId)
                    {
                        return p["shopitemid"].ToString();
                    }
                }
            }
            
            return null;
        }
        
        
        /// <summary>
        /// Matches on replaces the same way as getProductReplacement and returns that entry's
        /// params. Returns null when params is not a dictionary or nothing matches.
        /// </summary>
        public Dictionary<string, object> getProductParams(string productId)
        {
            if (m_promotedPremiumProducts != null && m_promotedPremiumProducts.Count > 0)
            {
                foreach (var p in m_promotedPremiumProducts)
                {
                    if (p["replaces"].ToString() == productId)
                    {
                        return p["params"] as Dictionary<string, object>;
                    }
                }
            }
            
            return null;
        }


        public void popupWasShown()
        {
            m_popupShown = TimeUtils.getServerTime();
            // PlayerPrefs stores ints, so the time is cast to int before it is saved under the
            // promotion id for the constructor to restore.
            PlayerPrefs.SetInt(m_id, (int) m_popupShown);
        }


        // action: displayed, click, purchase
        public void track(EStatsAction action, string context = null)
        {
            string eventName = "promotion";
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("name", m_id);
            data.Add("action", action.ToString().ToLower());
            data.Add("trigger", "none");
            data.Add("currency", 0);
            data.Add("price", 0);
            // An explicit context overrides the A/B tracking parameter. Trigger, currency and
            // price are always fixed at none, 0 and 0.
            data.Add("context", context != null ? context : m_abTestTrackingParameter);
            FlareTracking.track_event(eventName, data, true);
        }
        
        
        /// <summary>
        /// Reads the bundleid custom parameter and returns the prefab of the first bundle template
        /// that has that id and a non-null prefab. Returns null when the parameter is absent or
        /// nothing matches.
        /// </summary>
        public string getPrefab()
        {
            string preferedBundleId = getCustomParam(BUNDLE_ID_KEY);

            if (preferedBundleId != null)
            {
                foreach (BundleTemplate bundle in BundleTemplate.Templates)
                {
                    if (bundle.Id == preferedBundleId && bundle.Prefab != null)
                    {
                        return bundle.Prefab;
                    }
                }
            }

            return null;
        }
    }
}
