using UnityEngine;

public class UnityAudioLayer : MonoBehaviour {
	
	public AudioSource audio_source;
	
	public void InitAudio(){
		// the game's sounds play through this source
		audio_source = gameObject.AddComponent<AudioSource>();
	}
	
}
