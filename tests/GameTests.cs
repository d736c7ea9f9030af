// The game's jobs, through the start's scene as Unity joins the scripts.
using System;
using System.IO;
using System.Reflection;
using Ralvelia;
using UnityEngine;
using Xunit;

// the scripts keep static state: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test calls Start, which rebuilds the scene over an empty data folder and resets the statics
/// that the scripts keep between scenes.
/// </summary>
public class GameTests {

	/// <summary>
	/// Used as persistentDataPath, so the save file lives here and is gone at each Start.
	/// </summary>
	public static readonly string DATA = Path.Combine(Path.GetTempPath(), "ralvelia-tests");
	/// <summary>
	/// The folder the more-games and news URLs point at; MoreGamesTests fill it.
	/// </summary>
	public static readonly string PROMO = Path.Combine(Path.GetTempPath(), "ralvelia-tests-promo");

	// a new player on a device with an empty data folder, then the scene and its Awake
	public static UnityManager Start(RuntimePlatform platform = RuntimePlatform.Android, int memory = 1024, int width = 1280, float dpi = 320){
		// Without this, a save from an earlier test would be loaded during Awake.
		if(Directory.Exists(DATA)){
			Directory.Delete(DATA, true);
		}
		// Height is always 720 here; only width varies between tests.
		Host.SetDevice(platform, memory, width, 720, dpi, DATA);
		Host.PointPromoAt(PROMO);
		// MoreGames and PopupManager are static, so each test sets them back to the same starting
		// values before Awake runs.
		MoreGames.check_time = 0;
		MoreGames.attempts = 0;
		MoreGames.MORE_CUR_VERSION = -1;
		MoreGames.NEWS_CUR_VERSION = -1;
		MoreGames.news_ready = false;
		PopupManager.promo_tex = null;
		PopupManager.SHOW_POPUP = false;
		return Host.LoadScene().GetComponent<UnityManager>();
	}

	// what the scripts print while running
	public static string Output(Action run){
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		// The finally restores the console even when run throws, otherwise later output would go
		// into this StringWriter.
		try{
			run();
		}finally{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	public static RGame Game(UnityManager m){
		// game is a private field of UnityManager, so it is read by reflection; renaming that
		// field makes this throw.
		return (RGame)typeof(UnityManager).GetField("game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);
	}

	[Fact]
	public void StartSetsUpTheDeviceTheGameAndTwelveLayers(){
		UnityManager m = null;
		// Start runs inside Output so the log written during Awake is captured.
		string log = Output(() => m = Start());

		Assert.False(UnityManager.in_editor);
		Assert.True(UnityManager.TOUCH);
		Assert.False(UnityManager.tablet);
		// 1280 by 720 gives about 1.78.
		Assert.Equal(1280.0f/720.0f, UnityManager.ratio);
		Assert.True(UnityManager.screen_wide);
		Assert.Equal(2, UnityManager.ipowerful);
		Assert.NotNull(m.audio_layer_script.audio_source);
		Assert.Equal(-10, m.camera_script.cam_position.z);
		Assert.Equal(GameState.GS_GAMEPLAY, Game(m).game_state);
		Assert.Same(m.store_script, m.GetComponent<UnityStore>());
		Assert.Equal(12, m.render_layer_script.Length);
		for(int i=0;i<12;i++){
			Assert.Same(m.transform, m.render_layer[i].transform.parent);
			Assert.Equal(i>=8, m.render_layer_script[i].ui_layer);
			// Only layer 7 and the UI layers 8 to 11 get a texture at start.
			Assert.Equal(i==7 || i>=8, m.render_layer_script[i].renderer.material.mainTexture != null);
		}
		Assert.Contains("Finished Loading Unity Manager", log);
	}

	// texture sizes of the placeholders: Textures/ 4, TexturesLo/ 2, TexturesLo/*_c 1
	[Theory]
	[InlineData(RuntimePlatform.Android, 2048, 1280, 3, 3, 2, 4)]
	[InlineData(RuntimePlatform.Android, 800, 2048, 2, 2, 2, 4)]
	[InlineData(RuntimePlatform.Android, 400, 1280, 1, 1, 1, 2)]
	[InlineData(RuntimePlatform.IPhonePlayer, 200, 1280, 0, 1, 1, 1)]
	[InlineData(RuntimePlatform.OSXEditor, 200, 1280, 2, 2, 2, 2)]
	public void EachTierLoadsItsTextures(RuntimePlatform platform, int memory, int width, int tier, int particle, int game_size, int ui_size){
		// Reading the sizes against the placeholders above: for the 400 MB Android row, tier 1
		// gives layer 7 a width-1 texture (a TexturesLo _c file) and layer 9 a width-2 one
		// (TexturesLo).
		UnityManager m = Start(platform, memory, width, 264);
		Assert.Equal(tier, UnityManager.ipowerful);
		Assert.Equal(particle, UnityManager.iparticle);
		Assert.Equal(game_size, m.render_layer_script[7].renderer.material.mainTexture.width);
		Assert.Equal(ui_size, m.render_layer_script[9].renderer.material.mainTexture.width);
		// The UI layers 9 and 11 share one texture object.
		Assert.Same(m.render_layer_script[9].renderer.material.mainTexture, m.render_layer_script[11].renderer.material.mainTexture);
	}

	[Fact]
	public void LongFrameUpdatesTwiceTheSecondWithSecondFrame(){
		UnityManager m = Start();
		RGame game = Game(m);
		Host.Frame(m.gameObject, 1.0f/60.0f);
		Assert.False(game.second_frame);
		// A 0.05 s frame, longer than two 1/60 s frames, sets second_frame; the next normal frame
		// clears it again.
		Host.Frame(m.gameObject, 0.05f);
		Assert.True(game.second_frame);
		Host.Frame(m.gameObject, 1.0f/60.0f);
		Assert.False(game.second_frame);
	}

	[Fact]
	public void FramesSaveOnTheTimer(){
		UnityManager m = Start();
		// 16 seconds per Update: the first totals 16, under SAVE_TIME of 30, the second totals 32
		// and saves.
		Time.deltaTime = RGame.SAVE_TIME/2+1;
		m.gameObject.SendMessage("Update");
		Assert.False(File.Exists(RGame.save_filename));
		m.gameObject.SendMessage("Update");
		Assert.True(File.Exists(RGame.save_filename));
	}

	[Fact]
	public void LateUpdateFillsEveryLayerAroundTheCamera(){
		UnityManager m = Start();
		foreach(UnityRenderLayer l in m.render_layer_script){
			// Cleared so the assertions prove LateUpdate assigned the vertices again.
			l.mesh.vertices = null;
		}
		Host.Frame(m.gameObject, 1.0f/60.0f);
		for(int i=0;i<12;i++){
			Assert.Same(m.render_layer_script[i].b_vertices, m.render_layer_script[i].mesh.vertices);
		}
		// Only the first eleven layers are checked for bounds centred on the camera.
		for(int i=0;i<11;i++){
			Assert.Equal(m.camera_script.cam_position, m.render_layer_script[i].mesh.bounds.center);
		}
	}

	[Fact]
	public void LayerBatchesQuadsIntoItsMesh(){
		UnityRenderLayer l = Start().render_layer_script[3];
		Assert.Equal("RL_GAME3", l.layer_name);
		Assert.Equal(3003, l.renderer.material.renderQueue);

		// A vertex of quad 300, just past the 300 drawn, is dirtied; after drawing it reads back
		// 0.
		l.MXvertices[300*4+2].y = 5;
		l.EndDrawing(300);
		l.DrawFinal();
		Assert.True(l.meshReset);
		// 300 quads round up to 384, three steps of 128, so the index array is rebuilt and
		// meshReset is set.
		Assert.Equal(384*6, l.mesh.triangles.Length);
		Assert.Equal(0, l.mesh.vertices[300*4+2].y);

		int[] triangles = l.mesh.triangles;
		// 384 fits the current size, so nothing is rebuilt and the same triangle array stays.
		l.EndDrawing(384);
		l.DrawFinal();
		Assert.False(l.meshReset);
		Assert.Same(triangles, l.mesh.triangles);

		Texture2D tex = new Texture2D(1, 1);
		l.SetTexture(tex);
		Assert.Same(tex, l.renderer.material.mainTexture);
	}

	[Theory]
	[InlineData(256, 256)]
	[InlineData(257, 384)]
	[InlineData(1408, 1408)]
	[InlineData(5000, 1408)]
	public void LayerStepsBy128UpToTenSteps(int quads, int total){
		UnityRenderLayer l = Start().render_layer_script[0];
		l.EndDrawing(quads);
		// 257 rounds up to 384, the next multiple of 128; 5000 stops at 1408, eleven times 128,
		// the same as 1408 itself.
		Assert.Equal(total, l.numTotalQuads);
		Assert.Equal(total*6, l.b_triIndices.Length);
	}

	[Fact]
	public void PauseAndQuitSaveResumeChecksTheNextDay(){
		UnityManager m = Start();
		RGame game = Game(m);
		// Pausing sets paused and writes the save.
		m.OnApplicationPause(true);
		Assert.True(game.paused);
		Assert.True(File.Exists(RGame.save_filename));
		m.OnApplicationPause(false);
		Assert.True(game.check_for_next_day);
		// The file is deleted so that the next save can only come from OnApplicationQuit; the new
		// scene then loads paused as true from it.
		File.Delete(RGame.save_filename);
		m.OnApplicationQuit();
		Assert.True(Game(Host.LoadScene().GetComponent<UnityManager>()).paused);
	}

	[Fact]
	public void PauseDuringGameOverDoesNotPause(){
		UnityManager m = Start();
		// In the game-over sub-state a pause leaves paused false.
		Game(m).sub_state = RSubState.RS_GAMEPLAY_GAMEOVER;
		m.OnApplicationPause(true);
		Assert.False(Game(m).paused);
	}

	[Fact]
	public void CapitalizeUpperCases(){
		// Capitalize upper-cases every letter, not just the first; UnityManager is created here
		// with no GameObject.
		Assert.Equal("HELLO WORLD", new UnityManager().Capitalize("Hello world"));
	}
}
