// Stands in for the Unity engine: scene objects and their components, no scenes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public class GameObject {

		static List<GameObject> all = new List<GameObject>();

		public string name;
		public int layer;
		public Transform transform;
		List<Component> components = new List<Component>();

		public GameObject(string name){
			this.name = name;
			transform = AddComponent<Transform>();
			all.Add(this);
		}

		// the newest object of that name, as a freshly loaded scene holds it
		public static GameObject Find(string name){
			return all.FindLast(g => g.name == name);
		}

		public T AddComponent<T>() where T : Component, new() {
			return (T)Add(new T());
		}

		public Component AddComponent(string class_name){
			return Add((Component)Activator.CreateInstance(typeof(GameObject).Assembly.GetType("UnityEngine."+class_name, true)));
		}

		Component Add(Component c){
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component {
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type){
			return components.Find(c => type.IsInstanceOfType(c));
		}

		// calls the method of that name on every script of the object, as the engine calls Awake, Update...
		public void SendMessage(string method, params object[] args){
			foreach(Component c in components.ToArray()){
				MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if(m != null){
					m.Invoke(c, args);
				}
			}
		}
	}

	public class Component {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type){ return gameObject.GetComponent(type); }
	}

	public class MonoBehaviour : Component {}

	public class Transform : Component {
		public Transform parent;
		public Vector3 position;
	}

	public class BoxCollider : Component {}

	public class AudioSource : Component {}
}
