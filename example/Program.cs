// The start: plays the host's part (what the Unity player and the PortalMenu scene would do) and no more.
// The game's log goes to the console as it runs; the screen's content is printed at the end.
// Start the server stand-in first (see README), then: dotnet run --project example
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static int Main()
	{
		Initializer.InitAllIfNeeded();

		// The PortalMenu scene's objects, as the scene file would hold them.
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.orthographic = true;
		GameObject menuObject = new GameObject("PortalMenu");
		menuObject.SetActive(false);
		PortalMenu menu = menuObject.AddComponent<PortalMenu>();
		menu.cam = cam;
		menu.levelPrefab = Resources.Load<GameObject>("Prefabs/PortalMenuItem");
		menu.moveBase = Child(menuObject, "MoveBase").transform;
		// The list scrolls with moveBase; its first child is the unlock-all offer, the rows follow it.
		menu.scrollList = menu.moveBase.gameObject;
		menu.shop_item = Child(menu.scrollList, "UnlockAllOffer").AddComponent<ShopItem>();
		menu.scrollTop = Child(menuObject, "ScrollTop").transform;
		menu.scrollBottom = Child(menuObject, "ScrollBottom").transform;
		menu.scrollBottom.localPosition = new Vector3(0, -8, 0);
		menu.loadingObj = Child(menuObject, "Loading");
		menu.loadingObj.SetActive(false);
		menu.loadingText = Child(menuObject, "LoadingText");
		menu.loadingProgressBar = Child(menuObject, "ProgressBar").AddComponent<ProgressBar>();
		menu.loadingProgressBar.progressBar = menu.loadingProgressBar.gameObject.AddComponent<tk2dSlicedSprite>();
		menu.starLabel = Child(menuObject, "StarLabel").AddComponent<tk2dTextMesh>();
		menu.iapLabel = Child(menuObject, "UnlockAllPrice").AddComponent<tk2dTextMesh>();
		menu.shop_item.id = "SPECIAL_UNLOCK_ALL";
		menu.shop_item.realMoney = 1.99f;
		menuObject.SetActive(true);

		bool shown = EngineHost.RunUntil(() => !menu.loadingText.activeSelf || EngineHost.Logs.Any(l => l.StartsWith("Error:")), 15);
		EngineHost.RunFrames(30);

		Console.WriteLine("== PortalMenu (" + (shown ? "list shown" : "no list") + (PortalMenu.IsOffline ? ", offline" : ", online") + ")");
		Console.WriteLine("stars " + menu.starLabel.text + ", unlock all " + menu.iapLabel.text);
		foreach (PortalMenuItem row in menu.scrollList.GetComponentsInChildren<PortalMenuItem>())
		{
			string buttons = string.Join(" ", new[] { row.buyButton, row.playButton, row.offlineContainer }.Where(b => b.activeSelf).Select(b => b.name));
			Console.WriteLine(row.idLabel.text + " | " + row.difficultyLabel.text + " | price " + row.priceLabel.text + " | " + buttons
				+ " | picture " + (row.screenshot.material.mainTexture == row.offlineLevelPicture ? "placeholder" : "loaded"));
		}
		return shown ? 0 : 1;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}
}
