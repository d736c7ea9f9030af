// Stands in for the Unity engine: meshes, materials and textures keep what is set on them; nothing is rendered.
namespace UnityEngine {

	public class Mesh {
		public Vector3[] vertices;
		public Vector2[] uv;
		public Color[] colors;
		public int[] triangles;
		public Bounds bounds;

		public void Clear(){
			vertices = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			triangles = new int[0];
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh = new Mesh();
	}

	public class Renderer : Component {
		Material shared;
		bool instanced;

		// as in Unity, the first read makes the renderer its own copy of the material
		public Material material {
			get {
				if(!instanced && shared != null){
					shared = new Material(shared);
					instanced = true;
				}
				return shared;
			}
			set { shared = value; instanced = false; }
		}
	}

	public class MeshRenderer : Renderer {}

	public class Material {
		public int renderQueue;
		public Texture mainTexture;

		public Material(){}

		public Material(Material source){
			renderQueue = source.renderQueue;
			mainTexture = source.mainTexture;
		}
	}

	public class Texture {
		public int width;
		public int height;
	}

	public enum TextureFormat { ARGB32 }

	public class Texture2D : Texture {

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipmap = false){
			this.width = width;
			this.height = height;
		}

		// reads the size of a PNG image; no pixels are kept
		public bool LoadImage(byte[] data){
			if(data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G'){
				return false;
			}
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}
	}

	public class TextAsset {
		public byte[] bytes;
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}
}
