// Stands in for the Unity engine: the value types and maths that the scripts use.
namespace UnityEngine {

	public struct Vector2 {
		public float x, y;
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z){
			this.x = x; this.y = y; this.z = z;
		}

		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public static Vector3 operator *(Vector3 v, float f){
			return new Vector3(v.x*f, v.y*f, v.z*f);
		}
	}

	public struct Color {
		public float r, g, b, a;
	}

	public struct Bounds {
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size){
			this.center = center;
			this.size = size;
		}
	}

	public static class Mathf {
		public static float Max(float a, float b){ return System.Math.Max(a, b); }
		public static int Max(int a, int b){ return System.Math.Max(a, b); }
		public static int Min(int a, int b){ return System.Math.Min(a, b); }
	}

	public static class Random {
		static System.Random rnd = new System.Random();

		public static int Range(int min, int max){ return rnd.Next(min, max); }
	}
}
