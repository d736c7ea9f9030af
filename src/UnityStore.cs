/*
 * Component that only keeps the RGame reference passed to Init.
 */
using UnityEngine;
using Ralvelia;

public class UnityStore : MonoBehaviour {
	
	
	private RGame game;
	
	public void Init(RGame g){
		game = g;
	}
	
}
