using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BootTests : GameTest {
	// J01 + J03 client half: the start's path from "Game Pre Entry" to the entry screen.
	[Fact]
	public void PreEntry_BootsGameManagement_AndGoesToGameEntry() {
		BootScenes.Register(true);
		SceneManager.LoadScene("Game Pre Entry");
		EngineHost.RunFor(1f);
		Assert.True(Logged("version 1.0 (1)"));
		Assert.Equal("Game Entry", SceneManager.GetActiveScene().name);
		Assert.NotNull(GameManagement.GetInstance().savedData);
		Assert.False(GameManagement.GetInstance().textNotForDistribution.activeSelf);
	}
}
