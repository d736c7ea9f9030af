using UnityEngine;
using Ralvelia;

public class UnityStore : MonoBehaviour {
	
	
	private RGame game;
	
	public UnityStore(RGame g){
		game = g;
	}
	
}
