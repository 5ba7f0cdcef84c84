using UnityEngine;
using settings;
using utils;

namespace UI
{
	/// <summary>
	/// Draws an alliance's insignia: the sprite of its flag (settings.AllianceFlag) on a UISprite.
	/// </summary>
	public static class AllianceBadge
	{
		private const string POPUP_BADGE = "Alliance Badge";
		private const int BADGE_SIZE = 64;

		// The flag's sprite; an insignia with no flag template names its sprite itself.
		private static string getSpriteName(string insignia)
		{
			AllianceFlag flag;
			if (insignia != null && AllianceFlag.Templates != null && AllianceFlag.Templates.TryGetValue(insignia, out flag))
			{
				return flag.Sprite;
			}
			return insignia;
		}

		/// <summary>
		/// Puts the insignia on the sprite of go (adding the sprite if go has none); with
		/// keepSize false the sprite takes the size of a standard badge.
		/// </summary>
		public static UISprite CreateOnSprite(GameObject go, string insignia, bool keepSize = false)
		{
			UISprite sprite = go.GetComponent<UISprite>();
			if (sprite == null)
			{
				sprite = go.AddComponent<UISprite>();
			}
			sprite.spriteName = getSpriteName(insignia);
			if (!keepSize)
			{
				sprite.width = BADGE_SIZE;
				sprite.height = BADGE_SIZE;
			}
			return sprite;
		}

		public static void showBadge(Transform t, bool show)
		{
			t.gameObject.SetActive(show);
		}

		/// <summary>
		/// Adds the insignia to the content of a popup, as a badge of its own.
		/// </summary>
		public static void CreateForPopup(Transform content, string insignia)
		{
			Transform badge = UnityUtils.getTransform(content.gameObject, POPUP_BADGE);
			CreateOnSprite(badge.gameObject, insignia);
			showBadge(badge, insignia != null);
		}
	}
}
