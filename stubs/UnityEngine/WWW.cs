// Stands in for the Unity engine: a download in the background, http:// through HttpClient, file:// from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {

	public class WWW {

		static HttpClient http = new HttpClient();

		byte[] body = new byte[0];
		volatile bool done;

		public WWW(string url){
			Task.Run(() => {
				try{
					Uri uri = new Uri(url);
					body = uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : http.GetByteArrayAsync(uri).Result;
				}catch{
					body = new byte[0];
				}
				done = true;
			});
		}

		public bool isDone { get { return done; } }

		public string text { get { return System.Text.Encoding.UTF8.GetString(body); } }

		public Texture2D texture {
			get {
				Texture2D tex = new Texture2D(0, 0);
				tex.LoadImage(body);
				return tex;
			}
		}
	}
}
