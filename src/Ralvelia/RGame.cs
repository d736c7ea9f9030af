/*
 * Runs the game's state, drawing and saving for the UnityManager that owns it. Initialize sets
 * gameplay state, reads any save file, then starts the more-games list download for game id 3.
 * InitDrawing gives each of the manager's render layers the default material, its UI flag and a
 * render queue from RenderLayers. Update hands each frame to MoreGames' two download checks, while
 * UpdateSaving writes the save every SAVE_TIME seconds. The save file holds a key line, then
 * state, sub-state and paused flag, one per line.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.IO;

namespace Ralvelia {
	
	public enum GameState {
		GS_GAMEPLAY,
		GS_STORY
	}
	
	public enum RSubState {
		RS_GAMEPLAY,
		RS_GAMEPLAY_GAMEOVER
	}
	
	// render queue of each layer, in the order of UnityManager's layers
	public enum RenderLayers {
		/// <summary>
		/// Layer i gets queue 3000+i, so RL_GAME3 is 3003 and the twelve layers run up to 3011.
		/// </summary>
		RL_GAME0 = 3000,
		RL_GAME1,
		RL_GAME2,
		RL_GAME3,
		RL_GAME4,
		RL_GAME5,
		RL_GAME6,
		RL_GAME7,
		RL_UI0,
		RL_UI1,
		RL_UI2,
		RL_UI3
	}
	
	public class RGame {
		
		public const int THIS_GAME_ID = 3;
		public const float SAVE_TIME = 30.0f;
		/// <summary>
		/// Layers from this index up are UI layers; with twelve layers that is 8 to 11.
		/// </summary>
		public const int UI_LAYER_FIRST = 8;
		
		public GameState game_state;
		public RSubState sub_state;
		public bool paused = false;
		public bool second_frame = false;
		public bool check_for_next_day = false;
		
		private UnityManager manager;
		private float save_time = 0.0f;
		
		//
		// SAVE
		//
		public static readonly string save_filename = Application.persistentDataPath+"/SaveData.txt";
		public static string KEY_SAVE = "RGSV";
		
		public RGame(UnityManager m){
			manager = m;
		}
		
		public void Initialize(){
			
			game_state = GameState.GS_GAMEPLAY;
			sub_state = RSubState.RS_GAMEPLAY;
			LoadFromDevice();
			
			MoreGames.DownloadGameList(THIS_GAME_ID);
			
		}
		
		public void InitAtlasUVs(){
			// no atlas table yet
		}
		
		public void InitDrawing(){
			
			UnityRenderLayer[] layers = manager.render_layer_script;
			for(int i=0;i<layers.Length;i++){
				layers[i].material = manager.default_material;
				layers[i].ui_layer = i>=UI_LAYER_FIRST;
				if(layers[i].ui_layer){
					layers[i].SetOverlayLayer();
				}
				// The cast plus index gives each layer the matching RenderLayers value, e.g. layer
				// 9 gets 3009 (RL_UI1).
				layers[i].InitRenderLayer((int)RenderLayers.RL_GAME0+i);
			}
			
		}
		
		public void DebugLog(string s, bool force){
			Debug.Log(s);
		}
		
		public void UpdateSaving(){
			
			save_time += Time.deltaTime;
			// Time adds up across frames: two 16-second frames reach 32, so the save happens on
			// the second and the timer starts again.
			if(save_time>SAVE_TIME){
				save_time = 0.0f;
				SaveToDevice();
			}
			
		}
		
		public void Update(){
			MoreGames.CheckWWW();
			MoreGames.CheckNewsWWW();
		}
		
		public void Draw(){
			EndDrawing();
		}
		
		public void StoryDraw(){
			EndDrawing();
		}
		
		// no sprites yet: every layer ends its frame with no quads
		private void EndDrawing(){
			for(int i=0;i<manager.render_layer_script.Length;i++){
				manager.render_layer_script[i].EndDrawing(0);
			}
		}
		
		public void LoadFromDevice(){
			
			if(File.Exists(save_filename)){
				
				// Splits on any line ending, so files written with \r\n or \r read the same as
				// ones written with \n.
				string[] lines = Regex.Split(File.ReadAllText(save_filename), "\r\n|\r|\n");
				
				// An empty or short file throws on a missing index; the catch keeps the current
				// values, though fields parsed before the failing line stay changed.
				if(lines[0].Contains(KEY_SAVE)){
					try{
						game_state = (GameState)int.Parse(lines[1]);
						sub_state = (RSubState)int.Parse(lines[2]);
						paused = bool.Parse(lines[3]);
					}catch{
					}
				}
			}
			
		}
		
		public void SaveToDevice(){
			
			// Overwrites the whole file; the field order must match the order LoadFromDevice reads
			// them.
			StreamWriter wr = new StreamWriter(save_filename);
			string s = KEY_SAVE+"\n";
			s += ((int)game_state).ToString()+"\n";
			s += ((int)sub_state).ToString()+"\n";
			// bool.ToString gives "True" or "False", which bool.Parse reads back.
			s += paused.ToString()+"\n";
			wr.Write(s);
			wr.Close();
			
		}
		
	}
}
