/*
 * One row of the special-level list, plus its screenshot and level download. PortalMenu calls Set
 * for each level. Set fills the labels, builds an Inapp and a ShopItem costing the negated
 * ice-cream price, builds the backend URLs and starts LoadImage. LoadImage reads a cached
 * screenshot from persistentDataPath, or downloads one and caches it. UpdateButtons picks buy,
 * play or the offline container. It uses whether this level or unlock-all is owned, whether a
 * level file is on disk, and PortalMenu.IsOffline. LoadLevel starts LoadFromWWW, which downloads
 * the level if it is missing or its stored version is older, then loads the "special" scene.
 * During the download, Update writes progress into PortalMenu.shared.loadingProgress.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

public class PortalMenuItem : MonoBehaviour
{
    public tk2dTextMesh idLabel;
    public tk2dTextMesh difficultyLabel;
    public tk2dTextMesh priceLabel;

    public MeshRenderer screenshot;

    public tk2dSprite starSprite;
    public GameObject key;

    public GameObject buyButton;
    public GameObject playButton;

    public GameObject offlineContainer;
    public Texture2D offlineLevelPicture;

    /// <summary>
    /// Parsed from the price text; it stays 0 if the text is not a number.
    /// </summary>
    int icecreams;
    int levelID;
    /// <summary>
    /// Version from the server list, compared with the version stored after the last download.
    /// </summary>
    private int version = 1;

    /// <summary>
    /// Static, so one row's load blocks LoadLevel on every row.
    /// </summary>
    public static bool loading = false;

    Inapp inapp;
	ShopItem shop_item;

    /// <summary>
    /// Only LoadFromWWW assigns this field; LoadImage uses its own local, so only level downloads
    /// drive the progress bar.
    /// </summary>
    WWW www;

    private string particles = string.Empty;
    private string assetBundleScene = string.Empty;
    private string imageURL = string.Empty;
    private string bundleURL = string.Empty;

    void Start()
    {
    }

    public void Set(int id, int difficulty, string price, string particles, int rating, int version)
    {
        this.version = version;
        levelID = id;
        // Per-level purchase id; for example, level 1003 uses "SPECIAL_1003".
        inapp = new Inapp("SPECIAL_" + levelID, false, "none");
        UpdateButtons();

        // A rating from 1 to 3 selects sprite levelStar1 to levelStar3; 0 hides the star.
        if (rating > 0)
        {
            starSprite.SetSprite("levelStar" + rating);
        }
        else
        {
            starSprite.gameObject.SetActive(false);
        }

        if (LevelManager.IsKeyCollected(levelID))
        {
            key.SetActive(true);
        }
        else
        {
            key.SetActive(false);
        }

        this.particles = particles;

        // Indexed by difficulty, so valid values are 0 to 4. Any other value throws here, and
        // PortalMenu.ParseLevels catches it and stops building rows.
        string[] difficulties = {"NOT_USED", "EASY", "NORMAL", "HARD", "IMPOSSIBLE"};

		// Displayed number is the id minus 999; for example, 1003 shows "Special 4".
		idLabel.text = "Special "+(id-999);
        idLabel.Commit();

        difficultyLabel.text = Localization.GetLocalizedString(difficulties[difficulty]);

        // Difficulty 0 keeps the prefab's label color.
        if (difficulty == 1)
        {
            difficultyLabel.color = new Color(0.52f, 1.0f, 0.43f);
        }
        else if (difficulty == 2)
        {
            difficultyLabel.color = new Color(1.0f, 1.0f, 0.43f);
        }
        else if (difficulty == 3)
        {
            difficultyLabel.color = new Color(1.0f, 0.52f, 0.3f);
        }
        else if (difficulty >= 4)
        {
            difficultyLabel.color = new Color(0.4f, 0.4f, 0.4f);
        }

        int.TryParse(price, out icecreams);

        difficultyLabel.Commit();
        priceLabel.text = price;
        priceLabel.Commit();

        imageURL = IGBackend.GetBackendURL("/hp_special_levels/picture.php?level=" + id);
        StartCoroutine("LoadImage");

        bundleURL = IGBackend.GetBackendURL("/hp_special_levels/levels/special" + id + ".txt");

        shop_item = gameObject.AddComponent<ShopItem>();
        shop_item.id = inapp.id;
        shop_item.iap = inapp;
        // The cost is stored negated; for example, a price of "50" gives -50.
        shop_item.icecreams = -icecreams;
        shop_item.realMoney = 0;
    }

    IEnumerator LoadImage()
    {
        string path = Application.persistentDataPath + "/SpecialLevels/img" + levelID + ".png";
        bool saveCache = true;
        if (File.Exists(path))
        {
            saveCache = false;
            imageURL = "file://" + path;
        }
        WWW www = new WWW(imageURL);

        yield return www;

        Texture tex = null;

        if (www.error != null)
        {
            // On error the fallback picture is used and nothing is cached.
            tex = offlineLevelPicture;
        }
        else
        {
            tex = www.texture;

            // save picture
            if (saveCache)
            {
                string dir = System.IO.Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                FileStream file = new FileStream(path, FileMode.Create);
                file.Write(www.bytes, 0, www.bytes.Length);
                file.Close();
            }
        }

        screenshot.material.mainTexture = tex;
    }

    private void Update()
    {
        if (www != null)
        {
            // Converts WWW progress from 0–1 to the menu's 0–100 scale.
            PortalMenu.shared.loadingProgress = www.progress * 100;
        }
    }

    /// <summary>
    /// Updates the active buttons based on the check if the item is bought
    /// </summary>
    public void UpdateButtons()
    {
        // Owning either this level or unlock-all counts as bought.
        if (inapp.IsBought() || InappManager.Ptr().GetInapp("SPECIAL_UNLOCK_ALL").IsBought())
        {
            string xmlPath = GetLevelPath(levelID);

            // Bought but with neither the plain nor the compressed file on disk while offline, the
            // level cannot be downloaded, so only the offline container is shown.
            if (!File.Exists(xmlPath) && !File.Exists(xmlPath+".compressed") && PortalMenu.IsOffline)
            {
                buyButton.SetActive(false);
                playButton.SetActive(false);
                offlineContainer.SetActive(true);
            }
            else
            {
                buyButton.SetActive(false);
                playButton.SetActive(true);
                offlineContainer.SetActive(false);
            }
        }
        else
        {
            playButton.SetActive(false);

            // Show the buy button only if we are online
            if (PortalMenu.IsOffline)
            {
                offlineContainer.SetActive(true);
                buyButton.SetActive(false);
            }
            else
            {
                offlineContainer.SetActive(false);
                buyButton.SetActive(true);
            }
        }
    }

    public void OnTryPurchasePortalItem()
    {
		// Refreshes this row's buttons after the purchase.
		shop_item.SetAfterPurchaseCallback(UpdateButtons);
		shop_item.OnTryPurchase();
    }

    public void LoadLevel()
    {
		// The static flag stays set until LoadFromWWW finishes, so repeated taps do nothing.
		if (!loading)
        {
            CloudPlayerPrefs.Ptr().SetInt("previousPlayedLevel", levelID);

			LevelManager.currentLevel = levelID;
			string levelName = "special" + levelID;
			CloudPlayerPrefs.Ptr().SetString("special_levelname", levelName);
			loading = true;
			StartCoroutine("LoadFromWWW");
            // LoadFromWWW yields at least once before loading the scene, so this value is set
            // before the scene loads.
            SpecialLevelImporter.loadedParticleSystem = particles;
		}
    }

	public static string GetLevelPath(int levelNumber)
	{
		// Levels are saved as special<n>.xml; downloads are written with ".compressed" appended.
		string path = Application.persistentDataPath + "/SpecialLevels/special" + levelNumber + ".xml";
		return path;
	}

    IEnumerator LoadFromWWW()
    {
		string levelName = "special" + levelID;

        string path = GetLevelPath(levelID);

        Debug.Log("Load bundleURL: " + bundleURL);

        // Freezes the menu's input and scrolling until the scene changes.
        PortalMenu.shared.SetLoad();

		// The local XML file doesn't exist or version is out dated, load the file from server
		if ((!File.Exists(path) && !File.Exists(path+".compressed")) || CloudPlayerPrefs.Ptr().GetInt(levelName + "version", 0) < version)
		{
            // The progress bar is shown only when a download is needed.
            PortalMenu.shared.EnableProgressBar();
			www = new WWW(bundleURL);

			yield return www;
			
			// A failed download writes nothing, so the stored level and version stay as they were.
			if (string.IsNullOrEmpty(www.error))
			{
				// save level
				string dir = System.IO.Path.GetDirectoryName(path);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				// Only the compressed file is written, and the version is recorded after it, so
				// the next check sees the file as current.
				FileStream file = new FileStream(path + ".compressed", FileMode.Create);
				file.Write(www.bytes, 0, www.bytes.Length);
				file.Close();

				CloudPlayerPrefs.Ptr().SetInt(levelName + "version", version);
				CloudPlayerPrefs.Ptr().Save(false);
			}
		}
        
        // Without a download www is null here, so this just waits one frame.
        yield return www;

        // Clearing www stops Update from writing progress.
        loading = false;
        www = null;

        // The scene loads whether or not the download succeeded.
        Application.LoadLevel("special");

        yield return null;
    }
}
