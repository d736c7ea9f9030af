/*
 * Boots the game. It sorts the device into static quality settings by memory, screen size and
 * aspect ratio, sets up audio, camera, store and twelve render layers, then drives the RGame
 * instance every frame. Update runs game logic against a 60 Hz step and doubles the logic update
 * after slow frames. LateUpdate draws into the render layers and flushes them to their meshes.
 * Application pause and quit save the game.
 */
using System;
using Ralvelia;
using UnityEngine;

public class UnityManager : MonoBehaviour {
	
	private RGame game;
	  
	public GameObject[] render_layer;
	public UnityRenderLayer[] render_layer_script;
	private int num_render_layers;
	
	public Material default_material;
	
	public GameObject audio_layer;
	public UnityAudioLayer audio_layer_script;
	
	public GameObject main_camera;
	public UnityCamera camera_script;

	public BoxCollider box;
	public UnityStore store_script;
	
	/// <summary>
	/// Device tier 0..3, chosen from system memory and forced to 2 in the editor.
	/// </summary>
	public static int ipowerful;
	
	/// <summary>
	/// Texture level for game and UI layers: 2 loads from Textures, 1 or 0 from TexturesLo (see
	/// SetTextureByName).
	/// </summary>
	public static int itexture;
	public static int itexture_ui;
	
	/// <summary>
	/// Set by Update after a slow frame and cleared at the end of LateUpdate.
	/// </summary>
	public static bool fps30 = false;
	public static bool low_res = false;
	public static bool high_res = false;
	public static bool kamcord_on = false;
	public static bool tablet = false;
	public static bool screen_narrow = false;
	public static bool screen_wide = false;
	
	public static int iparticle = 1;
	
	public static float ratio = 1.5f;
	
	public static bool in_editor = true;
	
	public static bool TOUCH;
	public static int TEXTURE_MIN = 0;
	public static int TEXTURE_MAX = 2;
	public static int TEXTURE_MAX_UI = 2;
	
	public static bool FPS_TOGGLE = true;	
	
	public static int PARTICLE_MIN = 1;
	public static int PARTICLE_MAX = 3;
	
	private float delta_time;
	private const float DT = 1.0f/60.0f;
	
	/// <summary>
	/// in_editor is false only on Android and iPhone. TOUCH is set for those and the OSX editor,
	/// then forced false inside any editor.
	/// </summary>
	void Awake () {
		
		if(Application.platform == RuntimePlatform.Android ||
			Application.platform == RuntimePlatform.IPhonePlayer){
			in_editor = false;
		}else{
			in_editor = true;
		}
		
		if(Application.platform == RuntimePlatform.Android ||
			Application.platform == RuntimePlatform.IPhonePlayer || 
			Application.platform == RuntimePlatform.OSXEditor){
			TOUCH = true;
		}else{
			TOUCH = false;
		}
		
		if(Application.isEditor){
			TOUCH = false;
		}
		
		StartGame();
		
	}
	
	private void StartGame(){
		
		int device_system_memory = SystemInfo.systemMemorySize;
		
		// Clamping dpi to at least 128 keeps a zero reading from dividing by zero.
		float dpi = Mathf.Max(128,Screen.dpi);
		float w = Screen.width;
		float h = Screen.height;
		float w_inch = w/dpi;
		float h_inch = h/dpi;
		
		// Example: 1536 px at 264 dpi is about 5.8 inches, a tablet; 1136 px at 326 dpi is about
		// 3.5 inches.
		if(w_inch>5){
			tablet = true;
		}else{
			tablet = false;
		}
		
		// Examples: 1136x640 gives 1.775 (wide), 1024x768 gives 1.333 (narrow), and 960x640 gives
		// 1.5 (neither).
		ratio = w/h;
		
		if(ratio<1.35f){
			screen_narrow = true;
		}else if(ratio>1.51f){
			screen_wide = true;
		}
		
		// Memory is in MB: above 1100 gives 3, above 600 gives 2, above 300 gives 1, otherwise 0.
		// For example, 1024 MB gives tier 2.
		if(device_system_memory>1100){
			ipowerful = 3;
		}else if(device_system_memory>600){
			ipowerful = 2;
		}else if(device_system_memory>300){
			ipowerful = 1;
		}else{
			ipowerful = 0;
		}
		
		// PC 
		if(Application.isEditor){
			ipowerful = 2;
		}
		
		Application.targetFrameRate = 60;

			 // Each tier sets starting particle and texture levels plus the MIN/MAX ranges other
			 // code may use. Tablets get a higher UI texture level, and on tier 1 a higher game
			 // level too.
			 if(ipowerful==3){
			
				// HIGH
				iparticle = 3;
				itexture = 1;
				itexture_ui = 2;
				
				TEXTURE_MIN = 1;
				TEXTURE_MAX = 1;
				TEXTURE_MAX_UI = 2;
				
				FPS_TOGGLE = false;
				
				PARTICLE_MIN = 2;
				PARTICLE_MAX = 3;
				
			}else if(ipowerful==2){
			
				// TABLET
				iparticle = 2;
				itexture = 1;
				itexture_ui = 1;
				if(tablet)itexture_ui = 2;
				
				TEXTURE_MIN = 0;
				TEXTURE_MAX = 1;
				TEXTURE_MAX_UI = 2;
				
				FPS_TOGGLE = true;
				
				PARTICLE_MIN = 1;
				PARTICLE_MAX = 3;
				
			}else if(ipowerful==1){
			
				// PHONE
				iparticle = 1;
				itexture = 0;
				if(tablet)itexture = 1;
				itexture_ui = 1;
				
				TEXTURE_MIN = 0;
				TEXTURE_MAX = 1;
				TEXTURE_MAX_UI = 1;
				if(tablet)TEXTURE_MAX_UI = 2;
				
				FPS_TOGGLE = true;
				
				PARTICLE_MIN = 1;
				PARTICLE_MAX = 2;

			
			}else{
			
				// OTHER
				iparticle = 1;
				itexture = 0;
				itexture_ui = 0;
				if(tablet)itexture_ui = 1;
				
				TEXTURE_MIN = 0;
				TEXTURE_MAX = 0;
				TEXTURE_MAX_UI = 0;
				if(tablet)TEXTURE_MAX_UI = 1;
				
				FPS_TOGGLE = false;
				
				PARTICLE_MIN = 1;
				PARTICLE_MAX = 2;
			
			}
		
		box = GetComponent<BoxCollider>();
		
		// Audio and camera are set up before RGame is built. The layers are created after
		// game.Initialize and before InitDrawing, and textures come last because SetTextureByName
		// indexes render_layer_script.
		audio_layer = GameObject.Find("AudioLayer");
		audio_layer_script = audio_layer.GetComponent<UnityAudioLayer>();
		audio_layer_script.InitAudio();
		
		main_camera = GameObject.Find("Main Camera");
		camera_script = main_camera.GetComponent<UnityCamera>();
		camera_script.Init(ratio,tablet);
		
		game = new RGame(this);
		game.Initialize();
		game.InitAtlasUVs();
		
		store_script = gameObject.AddComponent<UnityStore>();
		store_script.Init(game);
		
		num_render_layers = 12;
		render_layer = new GameObject[num_render_layers];
		render_layer_script = new UnityRenderLayer[num_render_layers];
		for (int i=0; i<num_render_layers; i++) {
			render_layer[i] = new GameObject("RenderLayer"+i);
			render_layer[i].transform.parent = this.transform;
			render_layer_script[i] = render_layer[i].AddComponent<UnityRenderLayer>();
		}
		
		game.InitDrawing();

		SetGameTextures();
		SetUITextures();
		
		game.DebugLog("Finished Loading Unity Manager",false);
	}
	
	private void Update(){
		
		game.UpdateSaving();
		
		// Adds the frame time and removes one 60 Hz step. If more than one step is left over,
		// fps30 forces a double update and the backlog is dropped; a negative value is reset to 0.
		// Example: a 1/20 s frame leaves 0.0333, which is above DT, so two updates run.
		delta_time += Time.deltaTime;
		delta_time -= DT;
		
		if(delta_time>DT){
			// lets be at least 30...
			fps30 = true;
			delta_time = 0;
		}else if(delta_time<0){
			delta_time = 0;
		}
		
		if(fps30){
			// second_frame tells RGame which of the two updates is running.
			game.second_frame = false;
			game.Update();
			game.second_frame = true;
			game.Update();
		}else{
			game.second_frame = false;
			game.Update();
		}
		
	}

	private void LateUpdate () {
	
		if(game.game_state==GameState.GS_STORY){
			game.StoryDraw();
		}else{
			game.Draw();
		}
		
		fps30 = false;
		
		// Every layer except the last gets a 1000-unit box around the camera as its mesh bounds,
		// so Unity's culling keeps it visible.
		for(int j=0;j<num_render_layers-1;j++){
			render_layer_script[j].mesh.bounds = new Bounds(camera_script.cam_position,Vector3.one*1000);
		}
		
		for(int i=0;i<num_render_layers;i++){
			render_layer_script[i].DrawFinal();
		}
		
    }
	
	public void SetGameTextures(){
		
		// Layer 7 gets the first game atlas.
		SetTextureByName(render_layer_script[7], null, "GAMEATLAS0", true, true );
		
	}
	
	
	public void SetUITextures(){
		
		// Each call gives two layers the same texture object.
		SetTextureByName(render_layer_script[9], render_layer_script[11], "GAMEATLAS0", true, true );
		SetTextureByName(render_layer_script[8], render_layer_script[10], "GAMEATLAS1", true, true );
		
	}
	
	/// <summary>
	/// Picks a source from the quality level; story forces level 1. Level 2 decodes bytes from
	/// Resources/Textures. Level 1, or any level when comp is false, decodes from TexturesLo.
	/// Otherwise the _c variant in TexturesLo is used, loaded directly as a Texture when bits16 is
	/// set or decoded from bytes when it is not.
	/// </summary>
	public void SetTextureByName(UnityRenderLayer url, UnityRenderLayer url2, string tex_name, bool comp = false, bool bits16 = false, bool story = false){
			
		int i = url.ui_layer ? itexture_ui : itexture;
		if(story)i = 1;
		
		if(i==2){
			Texture2D temp_tex;
			TextAsset temp_t = Resources.Load("Textures/"+tex_name, typeof(TextAsset)) as TextAsset;
			temp_tex = new Texture2D(0,0,TextureFormat.ARGB32,false);
			temp_tex.LoadImage(temp_t.bytes);
			url.SetTexture(temp_tex);
			if(url2!=null){
				url2.SetTexture(temp_tex);
			}
			temp_t = null;
			// Forces a collection after dropping the byte asset reference.
			System.GC.Collect();	
		}else if(i==1 || !comp){
			Texture2D temp_tex;
			TextAsset temp_t = Resources.Load("TexturesLo/"+tex_name, typeof(TextAsset)) as TextAsset;
			temp_tex = new Texture2D(0,0,TextureFormat.ARGB32,false);
			temp_tex.LoadImage(temp_t.bytes);
			url.SetTexture(temp_tex);
			if(url2!=null){
				url2.SetTexture(temp_tex);
			}
			temp_t = null;
			System.GC.Collect();
		}else{
			// the compressed version...
			if(bits16){
				Texture temp_tex;
				temp_tex = (Texture)Resources.Load("TexturesLo/"+tex_name+"_c");
				url.SetTexture(temp_tex);
				if(url2!=null){
					url2.SetTexture(temp_tex);
				}
			}else{
				Texture2D temp_tex;
				TextAsset temp_t = Resources.Load("TexturesLo/"+tex_name+"_c", typeof(TextAsset)) as TextAsset;
				temp_tex = new Texture2D(0,0,TextureFormat.ARGB32,false);
				if(url2!=null){
					url2.SetTexture(temp_tex);
				}
				temp_tex.LoadImage(temp_t.bytes);
				url.SetTexture(temp_tex);
				temp_t = null;
				System.GC.Collect();
			}
		}
		
	}
	
	public string Capitalize(string s){
		
		return s.ToUpper();
	}
	
	/*
	 * 
	 * 
	 * 
	 * 
	 * new APP HANDLING
	 * 
	 * 
	 * 
	 */

    public void OnApplicationQuit() {
        if (game != null) {
            game.SaveToDevice();
        }
    }

    /// <summary>
    /// On pause, live gameplay that is not at game over is paused, and the game is saved. On
    /// resume, check_for_next_day is set on the game.
    /// </summary>
    public void OnApplicationPause(bool pause) {
        if (game != null && pause) {
            if (game.game_state == GameState.GS_GAMEPLAY) {
                if (game.sub_state != RSubState.RS_GAMEPLAY_GAMEOVER && !game.paused) {
                    game.paused = true;
                }
            }
            game.SaveToDevice();
        }
        if (game != null && !pause) {
            game.check_for_next_day = true;
        }
    }
	
}
