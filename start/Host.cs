// The start: does Unity's part for the game's scripts, on a device set from the command line.
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Ralvelia;

public static class Host {

	// start [platform] [memory_mb] [width] [height] [dpi] [--data DIR] [--promo FOLDER_OR_URL]
	public static void Main(string[] args){

		string[] device = { "Android", "1024", "1280", "720", "320" };
		string data_path = "data";
		string promo = null;
		for(int i=0, n=0;i<args.Length;i++){
			if(args[i]=="--data"){
				data_path = args[++i];
			}else if(args[i]=="--promo"){
				promo = args[++i];
			}else{
				device[n++] = args[i];
			}
		}
		SetDevice(Enum.Parse<RuntimePlatform>(device[0]), int.Parse(device[1]), int.Parse(device[2]), int.Parse(device[3]), float.Parse(device[4]), data_path);
		if(promo!=null){
			PointPromoAt(promo);
		}

		GameObject manager = LoadScene();
		UnityManager um = manager.GetComponent<UnityManager>();
		Console.WriteLine("tier: ipowerful="+UnityManager.ipowerful+" itexture="+UnityManager.itexture+" itexture_ui="+UnityManager.itexture_ui+
			" iparticle="+UnityManager.iparticle+" tablet="+UnityManager.tablet+" ratio="+UnityManager.ratio+
			" narrow="+UnityManager.screen_narrow+" wide="+UnityManager.screen_wide+" editor="+UnityManager.in_editor+" touch="+UnityManager.TOUCH);

		RunFrames(manager);

		foreach(UnityRenderLayer l in um.render_layer_script){
			Texture t = l.renderer.material.mainTexture;
			Console.WriteLine(l.gameObject.name+": "+l.layer_name+" queue "+l.renderer.material.renderQueue+(l.ui_layer ? " ui" : "")+
				" texture "+(t==null ? "none" : t.width+"x"+t.height)+" mesh "+l.mesh.vertices.Length+" vertices "+l.mesh.triangles.Length+" indices");
		}

		// the more-games menu's four slots, as NewGameExists checks them
		for(int i=0;i<4;i++){
			Console.WriteLine("game "+i+": "+MoreGames.GetGameName(i)+" | "+MoreGames.GetGameGenre(i)+" | "+MoreGames.GetGameDesc1(i)+" | "+MoreGames.GetGameDesc2(i)+
				(MoreGames.GetGameIsNew(i) ? " | NEW" : "")+" | "+MoreGames.GetGameLink(i));
		}
		Texture2D tex = PopupManager.promo_tex;
		Console.WriteLine("news_ready="+MoreGames.news_ready+" promo "+(tex==null ? "none" : tex.width+"x"+tex.height));

		manager.SendMessage("OnApplicationPause", true);
		PrintSave("on pause");
		manager.SendMessage("OnApplicationPause", false);
		manager.SendMessage("OnApplicationQuit");
		PrintSave("on quit");
	}

	public static void SetDevice(RuntimePlatform platform, int memory, int width, int height, float dpi, string data_path){
		Application.platform = platform;
		SystemInfo.systemMemorySize = memory;
		Screen.width = width;
		Screen.height = height;
		Screen.dpi = dpi;
		Directory.CreateDirectory(data_path);
		Application.persistentDataPath = Path.GetFullPath(data_path);
	}

	// the scene's objects with their scripts, then Awake as Unity calls it
	public static GameObject LoadScene(){
		new GameObject("AudioLayer").AddComponent<UnityAudioLayer>();
		GameObject camera = new GameObject("Main Camera");
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<UnityCamera>();
		GameObject manager = new GameObject("UnityManager");
		manager.AddComponent<BoxCollider>();
		manager.AddComponent<UnityManager>().default_material = new Material();
		manager.SendMessage("Awake");
		return manager;
	}

	// the more-games and news files from a folder or a server of this machine
	public static void PointPromoAt(string location){
		string url = (location.Contains("://") ? location : new Uri(Path.GetFullPath(location)).AbsoluteUri).TrimEnd('/')+"/";
		MoreGames.release_file_url = url+"MoreGamesData.txt";
		MoreGames.news_file_url = url+"NewsData.txt";
		MoreGames.news_texture_url = url+"NewsImage.png";
	}

	// ten frames, the sixth a long one, then more until the downloads end or give up (ten seconds at most)
	public static void RunFrames(GameObject manager){
		for(int f=0;f<10 || (f<600 && !(MoreGames.www_done && MoreGames.nwww_done && MoreGames.ntwww_done));f++){
			Frame(manager, f==5 ? 0.05f : 1.0f/60.0f);
		}
	}

	// one frame that takes dt seconds
	public static void Frame(GameObject manager, float dt){
		Thread.Sleep((int)(dt*1000));
		Time.deltaTime = dt;
		manager.SendMessage("Update");
		manager.SendMessage("LateUpdate");
	}

	static void PrintSave(string when){
		Console.WriteLine("saved "+when+" to "+RGame.save_filename+": "+File.ReadAllText(RGame.save_filename).Replace("\n", " "));
	}
}
