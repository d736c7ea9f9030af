/*
 * Store platforms, and static promo state: the news image and show flag.
 */
using UnityEngine;

namespace Ralvelia {
	
	public enum GamePlatform {
		IOS,
		GOOGLE,
		AMAZON,
		WP8
	}
	
	public static class PopupManager {
		
		public static Texture2D promo_tex = null;
		
		public static bool SHOW_POPUP = false;
		
	}
}
