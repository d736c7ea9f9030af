// The more-games list, the news promo and the store pages, their files served from a folder of this machine.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Ralvelia;
using UnityEngine;
using Xunit;

public class MoreGamesTests {

	// this game (3), another game and a game with no Google link
	const string LIST = "RGRI\n3\n"+
		"3\n1\nThis Game\nPuzzle\nOurs\nLeft out\nhttps://ios/this\nhttps://google/this\n-\n-\n"+
		"7\n2\nOther Game\nArcade\nAnother game\nOut now\nhttps://ios/other\nhttps://google/other\n-\n-\n"+
		"8\n3\nIOS Game\nRacing\nOnly on iOS\nSoon here\nhttps://ios/iosgame\n-\n-\n-\n";

	/// <summary>
	/// Its third line is the game id the news is about (7, another game); the theory rows below
	/// swap in 3 or leave only the first link.
	/// </summary>
	const string NEWS = "RGNW\n2\n7\n-\nhttps://google/news\n-\n-\n";

	static readonly string LIST_FILE = Path.Combine(GameTests.PROMO, "MoreGamesData.txt");

	// the promo folder holds these files, then a new player starts and runs until the downloads end
	static void Serve(string list, string news = null){
		if(Directory.Exists(GameTests.PROMO)){
			Directory.Delete(GameTests.PROMO, true);
		}
		Directory.CreateDirectory(GameTests.PROMO);
		File.WriteAllText(LIST_FILE, list);
		if(news!=null){
			File.WriteAllText(Path.Combine(GameTests.PROMO, "NewsData.txt"), news);
			// A placeholder texture copied in as the news image; the stub's LoadImage reads its
			// size as 4 wide.
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "Textures", "GAMEATLAS0.bytes"), Path.Combine(GameTests.PROMO, "NewsImage.png"));
		}
		// Start resets the statics, then frames run until every download ends or ten seconds pass.
		Host.RunFrames(GameTests.Start().gameObject);
	}

	[Fact]
	public void ListIsReadCachedAndServedWithoutThisGameOrUnlinkedGames(){
		Serve(LIST);
		// The downloaded list is cached word for word in the backup file.
		Assert.Equal(LIST, File.ReadAllText(MoreGames.backup_filename));
		// Three games are listed but only one counts: game 3 is this game and game 8 has no Google
		// link on this Android device.
		Assert.Equal(1, MoreGames.NUM_GAMES);
		Assert.Equal("Other Game", MoreGames.GetGameName(0));
		Assert.Equal("Arcade", MoreGames.GetGameGenre(0));
		Assert.Equal("Another game", MoreGames.GetGameDesc1(0));
		Assert.Equal("Out now", MoreGames.GetGameDesc2(0));
		// Slots past NUM_GAMES report as coming soon.
		Assert.True(MoreGames.GetIsComingSoon(1));
		Assert.Equal("Coming Soon", MoreGames.GetGameName(1));
		Assert.Contains("OpenURL: https://google/other", GameTests.Output(() => MoreGames.OpenGameLink(0)));
	}

	[Fact]
	public void FailedOrSlowDownloadFallsBackToTheCacheElseTheBuiltInList(){
		Serve(LIST);
		// With the list file gone and the count zeroed, the new scene can only get "Other Game"
		// from the cached backup.
		File.Delete(LIST_FILE);
		MoreGames.NUM_GAMES = 0;
		Host.RunFrames(Host.LoadScene());
		Assert.Equal("Other Game", MoreGames.GetGameName(0));

		File.Delete(MoreGames.backup_filename);
		// This listener accepts connections but never replies, so the download hangs until
		// GIVE_UP_TIME passes in one long Update.
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		MoreGames.release_file_url = "http://127.0.0.1:"+((IPEndPoint)silent.LocalEndpoint).Port+"/";
		GameObject manager = Host.LoadScene();
		Time.deltaTime = MoreGames.GIVE_UP_TIME+1;
		manager.SendMessage("Update");
		silent.Stop();
		Assert.True(MoreGames.www_done);
		// No cache and no reply leave the list empty.
		Assert.Equal(0, MoreGames.NUM_GAMES);
	}

	[Fact]
	public void NewBadgeStaysClearedOnceTheListIsUsed(){
		Serve(LIST);
		Assert.True(MoreGames.NewGameExists());
		MoreGames.SetMoreGamesUsed();
		Assert.False(MoreGames.NewGameExists());
		MoreGames.MORE_CUR_VERSION = -1;
		// With the version reset and a new scene, the badge stays cleared, so the used mark
		// outlives the in-memory version.
		Host.LoadScene();
		Assert.False(MoreGames.NewGameExists());
	}

	[Fact]
	public void OtherGamesNewerNewsShowsItsPromoFromTheSecondAttemptOnce(){
		Serve(LIST, NEWS);
		Assert.True(MoreGames.news_ready);
		Assert.Equal(4, PopupManager.promo_tex.width);
		// The first call shows nothing; the second shows the popup and clears news_ready.
		MoreGames.MaybeShowNews();
		Assert.False(PopupManager.SHOW_POPUP);
		MoreGames.MaybeShowNews();
		Assert.True(PopupManager.SHOW_POPUP);
		Assert.False(MoreGames.news_ready);
		Assert.Contains("OpenURL: https://google/news", GameTests.Output(MoreGames.OpenNewsLink));

		PopupManager.promo_tex = null;
		MoreGames.NEWS_CUR_VERSION = -1;
		// The same news again with the version reset fetches no image, so the news is shown only
		// once.
		Host.RunFrames(Host.LoadScene());
		Assert.Null(PopupManager.promo_tex);
	}

	[Theory]
	[InlineData("RGNW\n2\n3\n-\nhttps://google/news\n-\n-\n")]
	[InlineData("RGNW\n2\n7\nhttps://ios/news\n-\n-\n-\n")]
	public void NewsOfThisGameOrWithNoLinkFetchesNoImage(string news){
		Serve(LIST, news);
		Assert.False(MoreGames.news_ready);
		Assert.Null(PopupManager.promo_tex);
	}

	[Theory]
	[InlineData(GamePlatform.IOS, "itms-apps://itunes.com/apps/")]
	[InlineData(GamePlatform.GOOGLE, "http://play.google.com/store/apps/developer")]
	[InlineData(GamePlatform.AMAZON, "amzn://apps/android")]
	[InlineData(GamePlatform.WP8, "http://ralvelia.example/")]
	public void AllGamesOpensThePlatformsStorePage(GamePlatform platform, string page){
		GameTests.Start();
		GameServices.platform = platform;
		// Each platform value opens its own store page.
		Assert.Contains("OpenURL: "+page, GameTests.Output(MoreGames.OpenAllGames));
	}
}
