/*
 * Holds global settings as static fields: server paths, build flags, version, and store and
 * support links. init must run before api_path, media_path or bootloader_path are read, because
 * those fields stay null until it assigns them.
 */
using UnityEngine;

public static class __Config {
	public static string api_path;
	public static string media_path;
	public static string bootloader_path;
	public static string socket_path;

	public static bool QUICK_BUILD;

	public static string MODE = "live";
	public static bool DEBUG_MODE = true;

	public static int version_code = 19;
	public static string version_str = "0.0.19";

	public static string platform = "android";

	public static string ANDROID_PAGE_URL = "https://play.google.com/store/apps/details?id=com.example.games.slots";
	public static string FB_PAGE_URL      = "https://www.facebook.com/ExampleGamePage";
	public static string HELPDESK_URL     = "http://helpdesk.gameserver.example/support/discussions";
	public static string DEV_EMAIL        = "dev@gameserver.example";
	public static string DTCPOKER_URL     = "https://play.google.com/store/apps/details?id=com.example.games.poker";

	public static string GCM_SENDER_ID = "YOUR_GCM_SENDER_ID";

	public static void init(){

		// On any other platform, platform keeps the value it already has, which starts as
		// "android".
		if(Application.platform == RuntimePlatform.Android) platform =  "android";

		bootloader_path = "http://bootloader.gameserver.example";

		// Any MODE other than exactly "live" (string == is a case-sensitive ordinal comparison)
		// takes the local-network branch, which also turns on QUICK_BUILD.
		if(MODE == "live") {

			DEBUG_MODE = true;

			api_path    = "https://api.gameserver.example";
			media_path  = "http://cdn.gameserver.example";


		} else {

			DEBUG_MODE = true;

			api_path    = "http://192.168.1.36:3010";
			media_path  = "http://192.168.1.101/dynaconf";

			QUICK_BUILD = true;


		}

	}
}
