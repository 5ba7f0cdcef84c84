using System;
using combat;
using System.Security.Cryptography;
using MiniJSON;
using world;

namespace utils
{
	public class TextUtils 
	{
		/// <summary>
		/// Scales by 10000 and truncates toward zero to one decimal. 123456 gives 12.3 with "N1",
		/// and 120000 gives 12 with "N0".
		/// </summary>
		public static string OneDecimalPlace(float amount)
		{
			amount /= 10000.0f;
			amount  = (int)(amount * 10);
			amount /= 10.0f;
			int whole = UnityEngine.Mathf.FloorToInt(amount);
			return Localizer.formatNumber(amount, amount - whole <= 0.0001f ? "N0" : "N1");
		}

		/// <summary>
		/// This method will take a number and convert it to the format that you specify.
		/// For example, if you give displayValue value of 99.567989f and a "2" for num, it
		/// will output 99.57. If you say trim is true and you give 4.0f, it will output 
		/// "4", if you say trim is false, it will output "4.00".
		/// </summary>
		/// <returns>The places.</returns>
		/// <param name="displayValue">Display value.</param>
		/// <param name="num">Number.</param>
		/// <param name="trim">If set to <c>true</c> trim.</param>
		public static string DecimalPlaces(float displayValue, int num, bool trim = true)
		{
			string value = Localizer.formatNumber(displayValue, "F"+num);
			// Trimming is skipped when num is 0, so whole values such as "100" keep their zeros.
			if (trim && num > 0)
			{
				// Trailing zeros go first, then a dangling decimal separator. Both '.' and ',' are
				// stripped to cover locales where either is the separator. For example, 4.00
				// becomes "4".
				value = value.TrimEnd(new Char[] { '0' });
				value	= value.TrimEnd(new Char[] {'.'});
				value = value.TrimEnd(new Char[] { ',' });
			}
			return value;
		}

		/// <summary>
		/// Returns the UTF-8 MD5 as 32 lowercase hex characters.
		/// </summary>
		public static string MD5(string input){
			Byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
			var md5 = System.Security.Cryptography.MD5.Create();
			Byte[] hashBytes = md5.ComputeHash(inputBytes);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < hashBytes.Length; i++)
			sb.Append(hashBytes[i].ToString("x2"));   
			return sb.ToString();		
		}

		/// <summary>
		/// Converts to a readable credits string for UI.
		/// </summary>
		/// <param name="amount">Amount.</param>
		public static string Credits(float amount)
		{
			// Only values of 10000 or more in magnitude use the scaled format. Smaller values are
			// shown unformatted.
			if (UnityEngine.Mathf.Abs(amount) >= 10000) {
				return Localizer.lookup("resources", "resource02Format", Localizer.sub("value", OneDecimalPlace(amount)));
			}
			return amount.ToString();
		}

		public static UnityEngine.Color INVALID_COLOR = new UnityEngine.Color(0.8f,0.25f,0.25f, 1); 
		
		// Sets a button's NGUI label to the number needed to purchase.  If the player has enough money
		// the text is white, otherwise it is red.
		public static void setResourceLabel(UnityEngine.GameObject obj, int[] cost, int resource,string label){
			Player pc = Player.getPlayer(UserSerialization.ELocation.Home);
			// cost is indexed by the resource id, so it must have an entry at that index.
			string costStr = getResourceString(resource, cost[resource]);
			setButtonLabel(obj,label,costStr,pc.getResource(resource) >= cost[resource]);
		}

		public static void setButtonLabel(UnityEngine.GameObject obj, string label, string costStr, bool success){


			UnityEngine.Color clr = UnityEngine.Color.white;
			if(!success)clr = INVALID_COLOR;
			NGUIUtils.setLabel(obj,label,costStr,clr);
		}

		public static string getResourceString(int resource){
			Player pc = Player.getPlayer(UserSerialization.ELocation.Home);
			float value = pc.getResource (resource);
			return getResourceString (resource, value);
		}

		public static string getResourceString(int resource, float amount) {
			string str;
			// Resource 1 uses the credits format, -1 is truncated to an integer, and the rest are
			// rounded with "N0".
			if (resource == 1) {
				str = Credits (amount);
			} else if (resource == -1) {
				str = Localizer.formatNumber ((int)amount, "N0");
			} else {
				str = Localizer.formatNumber (amount, "N0");
			}
			return str;
		}


		public static string getResourceName(int resourceIndex) {
			// Index 0 looks up "resource01" and index 1 looks up "resource02".
			return Localizer.lookup ("resources", "resource0" + (resourceIndex + 1));
		}
		
		public static void floatingText(int[] resources, UnityEngine.Color color, UnityEngine.Vector3 pos)
		{
			int i = 0;
			float numResources = 0;
			// The array index is the resource id. Zero entries are skipped but still advance i.
			foreach (int val in resources)
			{
				if (val != 0)
				{
					//move resource floating texts each time to avoid overlapping
					pos.x -= numResources;
					pos.z -= numResources;
					NGUIUtils.FloatingText(getResourceString(i, val), null, 0, color, pos, NGUIUtils.ResourceFloatingTexts[i]);
					numResources++;
				}
				i++;
			}

			if (numResources != 0)
			{
				// The sound is chosen from the index returned by CostUtils.nonZeroIndex. It plays
				// once, no matter how many texts were shown.
				int nonZeroIndex = CostUtils.nonZeroIndex(resources);
				if(nonZeroIndex == 1)
					Engine.audio.AudioManager.Instance.queue("collectResources2");
				else
					Engine.audio.AudioManager.Instance.queue("collectResources");
				
			}
		}

		public static string getPaddedInt(int val)
		{
			// Pads only single digits, so 5 gives "05" and 12 gives "12".
			return val < 10 ? "0" + val.ToString() : val.ToString();
		}
	
		/// <summary>
		/// An empty string returns true.
		/// </summary>
		public static bool isAllWhiteSpace(string name){
			
	        foreach (Char c in name)
	        {
	            if (!Char.IsWhiteSpace(c))
	            {
	                // Not a white space
	                return false;
	            }
	        }
	
	        // If you reach this point
	        // All characters in the string are white spaces
	        return true;
		}

	}

}
