/*
 * Fetches a list of other games and a news promotion over HTTP, parses both from line-based text,
 * and answers per-index lookups for a cross-promotion screen. DownloadGameList starts both
 * requests, and the caller then polls CheckWWW and CheckNewsWWW each frame; these parse results
 * into shared static state. A failed or slow game-list download falls back to a copy cached on
 * disk, then to a bundled resource. The versions already seen are kept in a small status file, so
 * only newer games count as new and each news version is shown once.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.IO;

namespace Ralvelia {
	/// <summary>
	/// One parsed game record. ReadGameData stores any link field shorter than 10 characters as an
	/// empty string.
	/// </summary>
	public class GameInfo {
	
		public int id;
		public int release_num;
		public string name;
		public string genre;
		public string desc1;
		public string desc2;
		public string link_ios;
		public string link_google;
		public string link_amazon;
		public string link_wp8;
		
	}
	
	public static class MoreGames {
		
		/// <summary>
		/// Number of seconds, summed from frame deltas, that CheckWWW waits before abandoning the
		/// download and loading backup data.
		/// </summary>
		public const float GIVE_UP_TIME = 5.0f;
		
		public static WWW www;
		
		public static int num_games_in_list = 0;
	
		/// <summary>
		/// Indexed by position in the parsed file, not by id. A successful ReadGameData replaces
		/// the whole array.
		/// </summary>
		public static GameInfo[] games = new GameInfo[1];
	
		/// <summary>
		/// Id of the running game. UpdateIDRefs leaves out the entry with this id, and news for
		/// this id never fetches an image.
		/// </summary>
		public static int THIS_GAME_ID = -1;
		
		/// <summary>
		/// NUM_GAMES counts the displayable games, and id_ref maps display index 0..NUM_GAMES-1 to
		/// an index in games. Example: if games[1] is this game, id_ref starts {0,2,...}.
		/// </summary>
		public static int NUM_GAMES = 0;
		public static int[] id_ref = new int[1];
		
		public static bool www_done = false;

		public static string release_file_url = "http://ralvelia.example/release/MoreGamesData.txt";
		
		public static float check_time = 0.0f;
		
		/// <summary>
		/// Highest game release_num the player has seen. It stays -1 until loaded, so any
		/// release_num of 0 or more counts as new.
		/// </summary>
		public static int MORE_CUR_VERSION = -1;
		
		//
		// NEWS
		//
		
		public static string news_link_ios;
		public static string news_link_google;
		public static string news_link_amazon;
		public static string news_link_wp8;
		
		public static WWW nwww;
		
		public static bool nwww_done = false;
		
		public static string news_file_url = "http://ralvelia.example/release/NewsData.txt";
		
		public static WWW ntwww;
		
		/// <summary>
		/// Starts true so the image branch of CheckNewsWWW does nothing until a news file asks for
		/// an image.
		/// </summary>
		public static bool ntwww_done = true;
		
		public static string news_texture_url = "http://ralvelia.example/release/NewsImage.png";
		
		/// <summary>
		/// Set only once the promo image has arrived; MaybeShowNews checks it before showing the
		/// popup.
		/// </summary>
		public static bool news_ready = false;
		
		public static int news_id = -1;
		
		public static int news_version = -1;
		
		/// <summary>
		/// Highest news version already shown, kept in the status file.
		/// </summary>
		public static int NEWS_CUR_VERSION = -1;
		
		public static Texture2D news_texture = null;
		
		public static string KEY_NEWS = "RGNW";
		
		/// <summary>
		/// Counts calls to MaybeShowNews.
		/// </summary>
		public static int attempts = 0;
		
		//
		// STATUS
		//
		public static readonly string status_filename = Application.persistentDataPath+"/StatusData.txt";
		/// <summary>
		/// Each file's first line must contain its key, or the file is rejected.
		/// </summary>
		public static string KEY_STATUS = "RGSD";
		
		//
		// BACK UP
		//
		public static readonly string backup_filename = Application.persistentDataPath+"/MoreGamesData.txt";
		public static string KEY_RELEASE_INFO = "RGRI";
		
		/*
		 * 
		 * See if we have the latest info...
		 * 
		 */
		 
		public static void DownloadGameList(int this_game_id){
			
			// The platform must be set before parsing, because UpdateIDRefs reads it through
			// GetGameLinkRaw.
			GameServices.InitPlatform();
			// Loads the seen versions first, so comparisons against MORE_CUR_VERSION and
			// NEWS_CUR_VERSION use the stored values rather than -1.
			LoadStatusData();
			
			THIS_GAME_ID = this_game_id;
			www_done = false;
			// The random query value (0..49999) makes each request URL differ, which keeps HTTP
			// caches from returning an old copy.
			www = new WWW(release_file_url+"?p="+UnityEngine.Random.Range(0,50000).ToString());
			
			nwww_done = false;
			nwww = new WWW(news_file_url+"?p="+UnityEngine.Random.Range(0,50000).ToString());
			
		}
		
	
		/// <summary>
		/// Polled each frame until www_done is set. A completed download that parses is written to
		/// the disk cache, and one that fails to parse starts the fallback chain. Separately, once
		/// the summed time passes GIVE_UP_TIME or force_give_up is passed, the backup is loaded and
		/// polling stops.
		/// </summary>
		public static void CheckWWW(bool force_give_up = false){
			
			if(!www_done){
				
				if(www.isDone){			
					if(ReadGameData(www.text)){
						WriteGameData(www.text);
					}else{
						LoadBackupData();
					}
					www_done = true;
				}
				
				// This also runs in the frame the download completes. If both happen in one frame,
				// the list is parsed again from the disk copy just written.
				check_time += Time.deltaTime;
				if(check_time>GIVE_UP_TIME || force_give_up){
					LoadBackupData();
					www_done = true;
				}
				
			}
			
		}
		
		/// <summary>
		/// Polls in two phases: first it waits for the news text, then, if a newer promo for
		/// another game was announced, it waits for the image. When the image arrives, the texture
		/// goes to PopupManager and news_ready is set.
		/// </summary>
		public static void CheckNewsWWW(){
			
			if(!nwww_done){
				
				if(nwww.isDone){			
					if(ReadNewsData(nwww.text)){
						// Load a new WWW call for the promotion...
						if(news_id!=THIS_GAME_ID && news_version>NEWS_CUR_VERSION){
							// WE'RE GOOD....
							ntwww_done = false;
							ntwww = new WWW(news_texture_url+"?p="+UnityEngine.Random.Range(0,50000).ToString());
						}else{
							ntwww_done = true;
						}
					}
					// A failed parse still ends this phase; ntwww_done stays true, so nothing more
					// happens.
					nwww_done = true;
				}
				
			}else{
				
				if(!ntwww_done){
					
					if(ntwww.isDone){						
						news_texture = ntwww.texture;
						PopupManager.promo_tex = news_texture;
						ntwww_done = true;
						news_ready = true;
					}
					
				}
				
			}
			
		}
		
		/// <summary>
		/// Expected layout, one value per line: a header containing KEY_NEWS, the version, a game
		/// id, then the IOS, GOOGLE, AMAZON and WP8 links. A missing line or a non-integer throws,
		/// the exception is swallowed and false is returned, but fields assigned before the failure
		/// keep their new values.
		/// </summary>
		public static bool ReadNewsData(string s){
			
			string[] lines = Regex.Split (s, "\r\n|\r|\n");
			
			if(lines.Length>0){
	
				if(lines[0].Contains(KEY_NEWS)){
					
					try{
					
					news_version = int.Parse(lines[1]);
					news_id = int.Parse(lines[2]);
					
					news_link_ios = lines[3];
					if(news_link_ios.Length<10){
						news_link_ios = string.Empty;
					}
					news_link_google = lines[4];
					if(news_link_google.Length<10){
						news_link_google = string.Empty;
					}
					news_link_amazon = lines[5];
					if(news_link_amazon.Length<10){
						news_link_amazon = string.Empty;
					}
					news_link_wp8 = lines[6];
					if(news_link_wp8.Length<10){
						news_link_wp8 = string.Empty;
					}
					
					// If the current platform has no usable link, the version is set back to the
					// seen version. The greater-than test in CheckNewsWWW then fails, so no image
					// is fetched.
					if(GetNewsLink()==string.Empty){
						news_version = NEWS_CUR_VERSION;
					}
					
					return true;
					}catch{
					}
					
				}
				
			}
			
			return false;
		}
		
		/// <summary>
		/// With the default of 2, the popup can appear only from the second call on, and only once
		/// the image is ready. Showing it marks the news as used, so it does not show again.
		/// </summary>
		public static void MaybeShowNews(int min_attempt = 2){
			
			attempts++;
			
			if(attempts>=min_attempt && news_ready){
				PopupManager.SHOW_POPUP = true;
				SetNewsUsed();
			}
			
		}
		
		public static void SetNewsUsed(){
			
			news_ready = false;
			// Taking the maximum keeps the stored version from going backwards.
			NEWS_CUR_VERSION = Mathf.Max(news_version,NEWS_CUR_VERSION);
			SaveStatusData();
			
		}
		
		/// <summary>
		/// Records the highest displayable release, so GetGameIsNew returns false for every game
		/// currently listed.
		/// </summary>
		public static void SetMoreGamesUsed(){
			
			MORE_CUR_VERSION = MaxMoreGameVersion();
			SaveStatusData();
			
		}
		
		
		/// <summary>
		/// Reads the header line, then the seen game version and the seen news version. A missing
		/// file leaves the -1 defaults, and a bad number stops reading at that field.
		/// </summary>
		public static void LoadStatusData(){
			
			if(File.Exists(status_filename)){
				
				StreamReader sr = new StreamReader(status_filename);
	    		string fileContents = sr.ReadToEnd();
				sr.Close();
	    		string[] lines = Regex.Split (fileContents, "\r\n|\r|\n");
	    		
	    		if(lines.Length>0){
	    			if(lines[0].Contains(KEY_STATUS)){
	    				
	    				try{
	    					MORE_CUR_VERSION = int.Parse(lines[1]);
							NEWS_CUR_VERSION = int.Parse(lines[2]);

	    				}catch{
	    					
	    				}
						
	    			}
	    		}
			}
			
		}
		
		/// <summary>
		/// Overwrites the file with the same three-line layout that LoadStatusData reads.
		/// </summary>
		public static void SaveStatusData(){
			
			StreamWriter wr = new StreamWriter(status_filename);
			string s = KEY_STATUS+"\n";
			s += MORE_CUR_VERSION.ToString()+"\n";
			s += NEWS_CUR_VERSION.ToString()+"\n";
			wr.Write(s);
			wr.Close();
			
		}
		
		/// <summary>
		/// Tries the disk cache first, then the bundled MoreGamesData text asset, and returns at
		/// the first source that parses.
		/// </summary>
		public static void LoadBackupData(){

			// from disk
			if(File.Exists(backup_filename)){
				StreamReader sr = new StreamReader(backup_filename);
	    		string fileContents = sr.ReadToEnd();
				sr.Close();
				if(ReadGameData(fileContents)){
	    			return;
	    		}
			}
			
			// from internal
			TextAsset t = (TextAsset)Resources.Load("MoreGamesData", typeof(TextAsset));
	        if(t==null){
				return;
	        }
	        
	        if (ReadGameData(t.text)) {
	        	return;
	        }
			
		}

		public static void WriteGameData(string s){
			
			StreamWriter wr = new StreamWriter(backup_filename);
			wr.Write(s);
			wr.Close();
			
		}
		
		public static bool ReadGameData(string s){
			
			string[] lines = Regex.Split (s, "\r\n|\r|\n");
			
			if(lines.Length>0){
	
				if(lines[0].Contains(KEY_RELEASE_INFO)){
					
					try{
					
					num_games_in_list = int.Parse(lines[1]);
					
					games = new GameInfo[num_games_in_list];
					id_ref = new int[num_games_in_list];
					
					int count = 2;
					for(int i=0;i<num_games_in_list;i++){
						games[i] = new GameInfo();
						games[i].id = int.Parse(lines[count]); count++;
						games[i].release_num = int.Parse(lines[count]); count++;
						games[i].name = lines[count]; count++;	
						games[i].genre = lines[count]; count++;
						games[i].desc1 = lines[count]; count++;
						games[i].desc2 = lines[count]; count++;
						games[i].link_ios = lines[count]; 
						// A line shorter than 10 characters is treated as no link.
						if(games[i].link_ios.Length<10){
						    games[i].link_ios = string.Empty;
						}
						count++;
						games[i].link_google = lines[count]; 
						if(games[i].link_google.Length<10){
						    games[i].link_google = string.Empty;
						}
						count++;
						games[i].link_amazon = lines[count]; 
						if(games[i].link_amazon.Length<10){
						    games[i].link_amazon = string.Empty;
						}
						count++;
						games[i].link_wp8 = lines[count]; 
						if(games[i].link_wp8.Length<10){
						    games[i].link_wp8 = string.Empty;
						}
						count++;
					}
					
					// Must come after parsing, because it reads the newly built games array.
					UpdateIDRefs();
					
					return true;
					}catch{
						return false;
					}
				}else{
					return false;
				}
			}else{
				return false;
			}
		}
		
		/// <summary>
		/// Keeps, in file order, each game that is not this game and has a link of 10 or more
		/// characters for the current platform.
		/// </summary>
		public static void UpdateIDRefs(){
			
			int count = 0;
			string link_check;
			for(int i=0;i<num_games_in_list;i++){
				link_check = GetGameLinkRaw(i);
				if(games[i].id != THIS_GAME_ID && link_check.Length>=10){
					id_ref[count] = i;
					count++;
				}
			}
			NUM_GAMES = count;
		
		}
		
		/*
		 * 
		 * Get helpers...
		 * 
		 */
		
		public static bool GetIsComingSoon(int idx){
			// Display indices at or beyond NUM_GAMES are placeholder slots, and the getters below
			// return fixed filler text for them.
			if(NUM_GAMES>idx){
				return false;
			}else{
				return true;
			}
		}
		
		public static string GetGameName(int idx){
			if(NUM_GAMES>idx){
				return games[id_ref[idx]].name;
			}else{
				return "Coming Soon";
			}
		}
		
		public static string GetGameGenre(int idx){
			if(NUM_GAMES>idx){
				return games[id_ref[idx]].genre;
			}else{
				return string.Empty;
			}
		}
		
		public static string GetGameDesc1(int idx){
			if(NUM_GAMES>idx){
				return games[id_ref[idx]].desc1;
			}else{
				return "More games on the way";
			}
		}
		
		public static string GetGameDesc2(int idx){
			if(NUM_GAMES>idx){
				return games[id_ref[idx]].desc2;
			}else{
				return "Check back soon!";
			}
		}
		
		/// <summary>
		/// Checks the first num_to_check display slots; placeholder slots never count as new.
		/// </summary>
		public static bool NewGameExists(int num_to_check = 4){
			
			for(int i=0;i<num_to_check;i++){
				if(GetGameIsNew(i)){
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Returns the highest release_num among displayable games, or 0 when there are none.
		/// </summary>
		public static int MaxMoreGameVersion(){
			
			int max_version = 0;
			for(int i=0;i<NUM_GAMES;i++){
				
				if(NUM_GAMES>i){
					max_version = Mathf.Max(max_version,games[id_ref[i]].release_num);
				}
				
			}
			return max_version;
			
		}
		
		public static bool GetGameIsNew(int idx){
			if(NUM_GAMES>idx){
				// A game is new when it was released after the version recorded by
				// SetMoreGamesUsed.
				if(games[id_ref[idx]].release_num>MORE_CUR_VERSION){
					return true;
				}
			}
			return false;
		}
		
		public static void OpenGameLink(int idx){
			
			string link_to_open = GetGameLink(idx);
			
			if(link_to_open!=string.Empty){
				Application.OpenURL(link_to_open);
			}
			
		}
		
		/// <summary>
		/// Resolves a display index through id_ref to the current platform's link; bypass skips the
		/// NUM_GAMES check.
		/// </summary>
		public static string GetGameLink(int idx, bool bypass = false){
			
			if(NUM_GAMES>idx || bypass){
				
				switch(GameServices.platform){
					case GamePlatform.IOS:
						return games[id_ref[idx]].link_ios;
					case GamePlatform.GOOGLE:
						return games[id_ref[idx]].link_google;
					case GamePlatform.AMAZON:
						return games[id_ref[idx]].link_amazon;
					case GamePlatform.WP8:
						return games[id_ref[idx]].link_wp8;
					default:
						return string.Empty;
				}
				
			}else{
				
				return string.Empty;
				
			}
			
		}
		
		/// <summary>
		/// Takes a raw index into games, bounded by num_games_in_list, since UpdateIDRefs calls it
		/// while building id_ref.
		/// </summary>
		public static string GetGameLinkRaw(int idx){
			
			if(idx<num_games_in_list){
				
				switch(GameServices.platform){
					case GamePlatform.IOS:
						return games[idx].link_ios;
					case GamePlatform.GOOGLE:
						return games[idx].link_google;
					case GamePlatform.AMAZON:
						return games[idx].link_amazon;
					case GamePlatform.WP8:
						return games[idx].link_wp8;
					default:
						return string.Empty;
				}
				
			}else{
				
				return string.Empty;
				
			}
			
		}
		
		public static void OpenNewsLink(){
			
			string link_to_open = GetNewsLink();
			
			if(link_to_open!=string.Empty){
				Application.OpenURL(link_to_open);
			}
			
		}
		
		/// <summary>
		/// Returns an empty string for unlisted platforms, and null if no news file has been
		/// parsed.
		/// </summary>
		public static string GetNewsLink(){
			
			switch(GameServices.platform){
			case GamePlatform.IOS:
				return news_link_ios;
			case GamePlatform.GOOGLE:
				return news_link_google;
			case GamePlatform.AMAZON:
				return news_link_amazon;
			case GamePlatform.WP8:
				return news_link_wp8;
			default:
				return string.Empty;
			}
			
		}
		
		public static void OpenAllGames(){
			
			GameServices.OpenDeveloperList();
			
		}

	}
}
