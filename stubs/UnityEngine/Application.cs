// Stands in for the Unity engine: what the device and the player give, set by the host, and the engine's services.
using System;
using System.IO;

namespace UnityEngine {

	public enum RuntimePlatform { OSXEditor, IPhonePlayer, Android }

	public static class Application {
		public static RuntimePlatform platform = RuntimePlatform.OSXEditor;
		public static bool isEditor { get { return platform == RuntimePlatform.OSXEditor; } }
		public static int targetFrameRate;
		public static string persistentDataPath = ".";

		// no browser or store here: prints the URL that the device would open
		public static void OpenURL(string url){
			Console.WriteLine("OpenURL: "+url);
		}
	}

	public static class Screen {
		public static int width = 1280;
		public static int height = 720;
		public static float dpi = 320;
	}

	public static class SystemInfo {
		public static int systemMemorySize = 1024;
	}

	public static class Time {
		public static float deltaTime = 1.0f/60.0f;
	}

	public static class Debug {
		public static void Log(object message){
			Console.WriteLine(message);
		}
	}

	public static class Resources {

		// the file under Resources/ beside the program, by its path without extension
		public static object Load(string path, Type type = null){
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			if(!Directory.Exists(dir)){
				return null;
			}
			string[] files = Directory.GetFiles(dir, Path.GetFileName(path)+".*");
			if(files.Length == 0){
				return null;
			}
			byte[] bytes = File.ReadAllBytes(files[0]);
			if(type == null && Path.GetExtension(files[0]) == ".png"){
				Texture2D tex = new Texture2D(0, 0);
				tex.LoadImage(bytes);
				return tex;
			}
			return new TextAsset { bytes = bytes };
		}
	}
}
