/*
 * Holds the store platform chosen at start-up and opens the developer's catalogue page for it.
 * InitPlatform sets the shared platform field, which MoreGames also reads to choose per-platform
 * links, so it must run before any link lookup. OpenDeveloperList maps that value to a URL and
 * passes it to Application.OpenURL.
 */
using UnityEngine;

namespace Ralvelia {
	
    public static class GameServices {

        public static GamePlatform platform;

        public static void InitPlatform() {
            // This is a fixed assignment, and every platform switch in MoreGames follows this
            // value.
            platform = GamePlatform.GOOGLE;
        }

        public static void OpenDeveloperList() {

            string link_to_open = string.Empty;

            switch (platform) {
                case GamePlatform.IOS:
                    link_to_open = "itms-apps://itunes.com/apps/ralvelia/";
                    break;
                case GamePlatform.GOOGLE:
                    link_to_open = "http://play.google.com/store/apps/developer?id=Ralvelia";
                    break;
                case GamePlatform.AMAZON:
                    link_to_open = "amzn://apps/android?p=com.ralvelia.slydris&showAll=1";
                    break;
                case GamePlatform.WP8:
                    link_to_open = "http://ralvelia.example/";
                break;
				default:
					link_to_open = "http://ralvelia.example/";
                break;

            }

            if (link_to_open != string.Empty) {
                Application.OpenURL(link_to_open);
            }

        }

    }

}
