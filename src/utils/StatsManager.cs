using System;
using System.Collections.Generic;
using Platform;
using UI;
using world;

/// <summary>
/// Methods for tracking various game stats around the server.
/// </summary>
namespace utils
{
	/// <summary>
	/// Static helpers that send gameplay analytics through FlareTracking. Every event is sent with
	/// sendImmediately set to true, so none waits for a batch.
	/// </summary>
	public abstract class StatsManager
	{
		/// <summary>
		/// Event to track when a player clicks the system bubble (top-right of screen 
		/// that contains the backpack, inventory, etc.)
		/// </summary>
		public static void bubble(int id)
		{
			FlareTracking.track_event("bubble", new Dictionary<string, object>{ {"action", id}}, sendImmediately: true);
		}

		public static void replay(string context)
		{
			FlareTracking.track_event("replay", new Dictionary<string, object>{{"context", context}}, sendImmediately: true);
		}

		/// <summary>
		/// Tracks how much time the player spent in combat when leaving it.
		/// </summary>
		public static void quit_combat(float time)
		{
			FlareTracking.track_event("quit_combat", new Dictionary<string, object>{{"time", time}}, sendImmediately: true);
		}

		/// <summary>
		/// An empty or null context sends the event with no data dictionary at all, not with an
		/// empty "context" entry.
		/// </summary>
		public static void cache_purge(string context = null)
		{
			Dictionary<string, object> data = null;
			if(!string.IsNullOrEmpty(context))
			{
				data = new Dictionary<string, object>(){{"context", context}};
			}
			FlareTracking.track_event("cache_purge", data, sendImmediately: true);
		}

		/// <summary>
		/// When value is null, the event is sent with no data, so the "value" key is left out
		/// rather than sent as null.
		/// </summary>
		public static void count(string name, int? value = null)
		{
			if(value != null)
				FlareTracking.track_event(name, new Dictionary<string, object>{{"value", value}}, sendImmediately: true);
			else
				FlareTracking.track_event(name, null, sendImmediately: true);
		}

		public static void fatal(string context)
		{
			FlareTracking.track_event("fatal", new Dictionary<string, object>{{"context", context}}, sendImmediately: true);
		}

		public static void init_failed(string context)
		{
			FlareTracking.track_event("init_failed", new Dictionary<string, object>{{"context", context}}, sendImmediately: true);
		}

		/// <summary>
		/// Tracks currency granted to the player.
		/// </summary>
		/// <param name="currency">Id of currency.</param>
		/// <param name="quantity">Amount deposited.</param>
		/// <param name="context">Context.</param>
		private static void grant(string currency, int quantity, string context = null)
		{
			FlareTracking.track_currency_given (quantity, currency);
		}

		/// <summary>
		/// Ids that getCurrencyName does not map are dropped without tracking anything, and context
		/// is never forwarded.
		/// </summary>
		public static void grant(int currency, int quantity, string context = null)
		{
			string c_key = getCurrencyName(currency);
			if(c_key != null){
				grant(c_key, quantity, context);
			}
		}

		/// <summary>
		/// Grant PHZ via IAP
		/// </summary>
		/// <param name="quantity">Quantity.</param>
		/// <param name="productId">Product identifier.</param>
		/// <param name="productPrice">Product price.</param>
		/// <param name="currency">Currency.</param>
		/// <param name="receipt">Receipt.</param>
		public static void iap(int quantity, string productId, double productPrice, string currency, string receipt) {
		}

		/// <summary>
		/// Anaylzes a player's progress in the tutorial.
		/// </summary>
		/// <param name="id">Step of the tutorial that's complete (based on intro_flow_steps).</param>
		/// 
		public static void tutorial(int id)
		{
			// An id of 3 is tracked with the label "step_3", which shares the attempt counter kept
			// by the string overload.
			tutorial("step_" + id);
		}
		
		/// <summary>
		/// Anaylzes a player's progress in the tutorial.
		/// </summary>
		/// <param name="label">Label for tutorial step or event we want to track.</param>
		/// 
		public static void tutorial(string label)
		{
			string key = "stats.tutorial." + label;
			// The first call for a label reports attempt 1 and stores 2, so each repeat of the
			// same step reports one higher. The counter lives in PlayerPrefs, so it is per device.
			int attempt = UnityEngine.PlayerPrefs.HasKey(key) ? UnityEngine.PlayerPrefs.GetInt(key) : 1;
			UnityEngine.PlayerPrefs.SetInt(key, attempt + 1);
			FlareTracking.track_event("tutorial", new Dictionary<string, object>{{"action", label},{"attempt", attempt}}, sendImmediately: true);
		}
		
		/// <summary>
		/// Tracks an action on an objective.
		/// </summary>
		/// <param name="action">Action taken on the objective.</param>
		/// <param name="id">Objective identifier.</param>
		public static void objective(string action, string id)
		{
			FlareTracking.track_event("objective", new Dictionary<string, object>{{"action", action}, {"id", id}}, sendImmediately: true);
		}

		/// <summary>
		/// Tracks the user's command rank progression.
		/// </summary>
		/// <param name="rank">new Command Rank.</param>
		public static void advance_command_rank(int rank)
		{
			var attributes = new Dictionary<string, object>{{"command_rank", (int)rank}};
			FlareTracking.track_user_attributes(attributes);
			// The time at the old rank must be read here, before resetTimeAtCommandRank below
			// clears it.
			attributes = new Dictionary<string, object>{{"action", "command_rank_up"}, {"time_spent_in_last_command_rank", SessionTracker.getTimeAtCommandRank()}, {"command_rank", (int)rank}};
			FlareTracking.track_event("user_progress", attributes, sendImmediately: true);
			SessionTracker.resetTimeAtCommandRank();
		}

		/// <summary>
		/// Tracks if a player has finished a challenge.
		/// </summary>
		/// <param name="challengeId">Challenge that is being done.</param>
		public static void challenge_finished(string challengeId)
		{
			// Each challenge gets its own attribute key, for example "challenge_finished-abc",
			// always set to 1.
			var attributes = new Dictionary<string, object>{{"challenge_finished-"+challengeId, 1}};
			FlareTracking.track_user_attributes(attributes);
		}

		/// <summary>
		/// Tracks player's Zone Tier
		/// </summary>
		/// <param name="tier">Zone Tier number.</param>
		public static void advance_tier(int tier)
		{
			var attributes = new Dictionary<string, object>{{"tier", (int)tier}};
			FlareTracking.track_user_attributes(attributes);		
			// As with command rank, the time at the old tier is read before resetTimeAtTier clears
			// it.
			attributes = new Dictionary<string, object>{{"action", "tier_up"}, {"time_spent_in_last_tier", SessionTracker.getTimeAtTier()}, {"tier", (int)tier}};
			FlareTracking.track_event("user_progress", attributes, sendImmediately: true);
			SessionTracker.resetTimeAtTier();
		}

		/// <summary>
		/// Tracks real time user attributes.  Use this one after an action has already occurred.  
		/// </summary>
		/// <param name="attributes">Any user atttribute changes that matter for marketing analytics*.</param>
		public static void user(Dictionary<string, object> attributes) {
			FlareTracking.track_user_attributes (attributes);
		}

		/// <summary>
		/// Tracks display or purchase of shop items
		/// </summary>
		/// <param name="shop_type">shop type (e.g. academy, armory, drop, refinery, smelter, unique).</param>
		/// <param name="action">either 'display' or 'purchase'.</param>
		/// <param name="item_id">item_id item_id which includes item rarity (eg entry_common, drop_rare, armor_epic).</param>
		public static void shop(string shop_type, string action = "display", string item_id = null)
		{
			Dictionary<string, object> tracking;
			tracking = new Dictionary<string, object>{{"action", action}, {"shop_type", shop_type}};
			// item_id is sent only for purchases with a non-empty id. Display events never carry
			// it.
			if (action == "purchase" && item_id != null && item_id.Length > 0) 
			{
				tracking["item_id"] = item_id;
			}
			FlareTracking.track_event("shop", tracking, sendImmediately: true);
		}

		/// <summary>
		/// Maps 0 to "phz", 1 to "crd" and 2 to "inf". Any other id returns null, and callers treat
		/// null as "do not track".
		/// </summary>
		private static string getCurrencyName(int currency) {
			string c;
			switch(currency){
			case 1:
				c = "crd";
				break;
			case 0:
				c = "phz";
				break;
			case 2:
				c = "inf";
				break;
			default:
				c = null;
				break;
			}
			return c;
		}
	}
}
