/*
 * Builds the scrollable list of special levels and handles scrolling through it. Start sets the
 * unlock-all price label, removes moveBase's first child if that purchase is owned, and requests
 * the level list from the backend. A successful response is cached in PlayerPrefs and clears
 * IsOffline. On an error the cached copy is used instead; with no cache the list stays empty and
 * init stays false, so back and scrolling stay inactive. ParseLevels creates one PortalMenuItem
 * per level node, stacks the rows, totals the stars, grants achievements and sets totalHeight for
 * the scroll bounds. Update does drag scrolling with a fling velocity and eases back past either
 * end. While loading, it only drives the progress bar from loadingProgress, which the items write.
 */
using System;

using UnityEngine;

public class PortalMenu : MonoBehaviour
{
    public GameObject levelPrefab;
    public GameObject scrollList;

    public Transform moveBase;
    public Transform scrollTop;
    public Transform scrollBottom;

    public Camera cam;
    public GameObject loadingObj;

    /// <summary>
    /// Set through SetLoad by an item starting a level load; it blocks BackButton and scrolling.
    /// loadingProgress is on a 0–100 scale.
    /// </summary>
    public bool loading;
    public ProgressBar loadingProgressBar;
    public float loadingProgress;

    /// <summary>
    /// Mouse position from the previous frame, used to get the drag delta.
    /// </summary>
    public Vector3 oldMousePosition;
    bool moving;
    /// <summary>
    /// Carries over between frames, so a released drag keeps coasting.
    /// </summary>
    float velocity;
    /// <summary>
    /// Height of all rows; it sets the lower scroll bound together with the scrollTop to
    /// scrollBottom span.
    /// </summary>
    float totalHeight;
    int maxStars;
    int collectedStars;
    public tk2dTextMesh starLabel;

    /// <summary>
    /// True once ParseLevels has run; gates input in Update and BackButton.
    /// </summary>
    bool init;

    public GameObject loadingText;

    /// <summary>
    /// Assigned in Start; items reach the menu through it to freeze input and report progress.
    /// </summary>
    public static PortalMenu shared;
	/// <summary>
	/// Static, reset to true in Start and cleared only after a successful fetch; items read it to
	/// choose between buy, play and offline.
	/// </summary>
	public static bool IsOffline = true;

    Inapp inapp;
    public tk2dTextMesh iapLabel;
	public ShopItem shop_item;

	public void SetLoad() {
		loading = true;
		loadingObj.SetActive( true );
	}

    void Start()
    {
		// Reset before the request, so rows built from the cached list count as offline.
		IsOffline = true;
		Icecream.SessionIcecreams = 0;

        SoundManager.Ptr().PlayMenuMusic();

        inapp = new Inapp("SPECIAL_UNLOCK_ALL", false, "none");

        // Falls back to "$2.0" when the store price for the unlock-all id has not been loaded.
        if (ShopItem.iapPrices.ContainsKey(inapp.id))
        {
            iapLabel.text = ShopItem.iapPrices[inapp.id];
        }
        else
        {
            iapLabel.text = "$2.0";
        }

        // If unlock-all is already owned, the first child of moveBase is destroyed.
        if (inapp.IsBought())
            Destroy(moveBase.GetChild(0).gameObject);


        shared = this;
        CloudPlayerPrefs.Ptr().SetInt("previousPlayedLevel", 700);

        AchievementManager.Ptr().cam = null;

		Debug.Log ("Loading special level list...");
		LoadSpecialLevels ();
    }


	private void LoadSpecialLevels() {
		string url = IGBackend.GetBackendURL ("/hp_special_levels/list.php");

        // The callback takes one of two paths: on an error it falls back to the cache; otherwise
        // it caches the text, marks the menu online and parses.
        IGBackend.Ptr().Request(url, (SimpleJson.JsonObject)null, www => {
			if (www.error != null)
            {
				Debug.LogError(www.error);
				LoadOffline ();
			}
            else
            {
				// Overwritten on each success, so the offline path shows the last list that was
				// fetched.
				PlayerPrefs.SetString ("special_levels_cache", www.text);
				PlayerPrefs.Save ();
				IsOffline = false;
				ParseLevels (www.text);
			}
		});
	}

	private void LoadOffline() {
        string cache = PlayerPrefs.GetString ("special_levels_cache", string.Empty);

        if (!string.IsNullOrEmpty(cache))
        {
			ParseLevels (cache);
		}
	}

    void ParseLevels(string xml)
    {
        // Set before parsing, so even a parse exception leaves back and scrolling usable.
        init = true;

        try
        {
            XMLNode xmlDoc = XMLParser.Parse(xml);

            loadingText.SetActive(false);
            maxStars = 0;
            collectedStars = 0;

            totalHeight = 0;
            float rowHeight = 0;
            // Selects the level nodes under the first special_levels element.
            foreach (XMLNode node in xmlDoc.GetNodeList("special_levels>0>level"))
            {
                int number = 0;
                int.TryParse(node.GetValue("@number"), out number);
                int version = 1;
                // int.TryParse writes 0 when it fails, so a missing or bad @version gives 0, not
                // the initial 1; @number and @difficulty fall to 0 the same way.
                int.TryParse(node.GetValue("@version"), out version);

                // Each level is worth at most three stars.
                maxStars += 3;

                int rating = LevelManager.GetLevelRating(number);
                collectedStars += rating;

                string price = node.GetValue("@icecreams");
                int difficulty = 0;
                int.TryParse(node.GetValue("@difficulty"), out difficulty);

                string particles = node.GetValue("@particles");

                GameObject go = Instantiate(levelPrefab);
                PortalMenuItem item = go.GetComponent<PortalMenuItem>();

                item.Set(number, difficulty, price, particles, rating, version);
                Vector2 dimensions = go.GetComponent<tk2dSlicedSprite>().dimensions;
                // Converts sprite height to world units. For example, a height of 120 gives 120 /
                // 60 × 1.05 = 2.1 units per row.
                rowHeight = ((dimensions.y / 60) * 1.05f);


                go.transform.parent = scrollList.transform;
                // Rows stack downward by child index. The third row sits at y = -2 * rowHeight.
                go.transform.localPosition = -new Vector3(0, rowHeight) * (scrollList.transform.childCount - 1);
            }

            // The two thresholds are checked separately, so 45 or more stars completes both
            // achievements.
            if (collectedStars >= 45)
            {
                AchievementManager.Ptr().GetAchievement("THREE_STARS3_SPECIAL").Complete(true);
            }

            if (collectedStars >= 15)
            {
                AchievementManager.Ptr().GetAchievement("THREE_STARS2_SPECIAL").Complete(true);
            }


            // Uses rowHeight from the last row, so it assumes all rows have the same height.
            totalHeight += rowHeight * scrollList.transform.childCount;

            starLabel.text = collectedStars + "/" + maxStars;
            // Stored to cloud prefs so the totals are available outside this scene.
            CloudPlayerPrefs.Ptr().SetInt("portal_stars_collected", collectedStars);
            CloudPlayerPrefs.Ptr().SetInt("portal_stars_mx", maxStars);
            CloudPlayerPrefs.Ptr().Save(false);

            starLabel.Commit();
        }
        catch (Exception e)
        {
            // An exception stops parsing; rows created before it stay in the list.
            Debug.LogException(e);
        }
    }

    public void BackButton()
    {
        // Leaves only after the list was parsed and no level download is running.
        if (init && !loading)
        {
            Application.LoadLevel("WorldMap");
        }
    }

    public void EnableProgressBar()
    {
        loadingProgressBar.gameObject.SetActive(true);
    }

    void Update()
    {
        // The menu ignores all input while a purchase is being confirmed.
        if (ConfirmingPurchase.active)
            return;

        if (loading )
        {
            if (loadingProgressBar.gameObject.activeInHierarchy)
            {
                // Truncated to an int first. For example, 57.8 becomes 57, which sets progress to
                // 0.57.
                int p = (int)this.loadingProgress;
                loadingProgressBar.progress = p / 100f;
            }
            return;
        }

        if (init)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                BackButton();
            }

            if (Input.GetMouseButtonDown(0))
            {
                // Reset on press, so the first drag frame has no delta.
                oldMousePosition = Input.mousePosition;
            }

            if (Input.GetMouseButton(0))
            {
                // Drag delta in world units; dragging upward gives a positive y.
                Vector3 diff = cam.ScreenToWorldPoint(Input.mousePosition) - cam.ScreenToWorldPoint(oldMousePosition);

                // Each drag frame adds 14 times the delta to velocity, then damps it by a lerp of
                // factor dt × 8.
                velocity += diff.y * 14f;
                velocity = MyMath.Lerp(velocity, 0, DeltaTime.time * 8);
                Move(diff.y);
            }
            else
            {
                // Above the top (y below 0), the list eases back to 0 and the fling is damped; z
                // is held at -2.2.
                if (moveBase.localPosition.y < 0)
                {
                    moveBase.localPosition = new Vector3(0,
                                                         MyMath.Lerp(
                                                             moveBase.localPosition.y, 0, DeltaTime.time * 8),
                                                         -2.2f);
                    velocity = MyMath.Lerp(velocity, 0, DeltaTime.time * 8);
                }
                else if (moveBase.localPosition.y - totalHeight >
                         scrollBottom.localPosition.y - scrollTop.localPosition.y)
                {
                    moveBase.localPosition = new Vector3(0,
                                                         MyMath.Lerp(
                                                             moveBase.localPosition.y,
                                                             scrollBottom.localPosition.y - scrollTop.localPosition.y +
                                                             totalHeight, DeltaTime.time * 8), -2.2f);
                    velocity = MyMath.Lerp(velocity, 0, DeltaTime.time * 8);
                }
                else
                {
                    // Inside the bounds, the list coasts on the remaining velocity.
                    Move(velocity * DeltaTime.time);
                }

                // Extra damping on every frame without a drag.
                velocity = MyMath.Lerp(velocity, 0, DeltaTime.time * 6);
            }

            // Updated every frame, so each delta covers only one frame.
            oldMousePosition = Input.mousePosition;
        }
    }

    public void Move(float amount)
    {
        // Past either end, moving further out goes at 40 % of the amount. For example, amount −1
        // at y −0.5 moves only −0.4. Moving back inward goes at full speed.
        float curPos = moveBase.localPosition.y;
        if (curPos < 0 && amount < 0)
        {
            moveBase.localPosition += new Vector3(0, amount * 0.4f, 0);
            velocity = MyMath.Lerp(velocity, 0, DeltaTime.time * 8);
        }
        else if (curPos - totalHeight > scrollBottom.localPosition.y - scrollTop.localPosition.y &&
                 amount > 0)
        {
            moveBase.localPosition += new Vector3(0, amount * 0.4f, 0);
            velocity = MyMath.Lerp(velocity, 0, DeltaTime.time * 8);
        }
        else
        {
            moveBase.localPosition += new Vector3(0, amount, 0);
        }
    }

    public void OnTryPurchasePortalMenu()
    {
        // The callback is set before the purchase starts, so it is in place when the purchase
        // finishes.
        shop_item.SetAfterPurchaseCallback(AfterPurchase);
        shop_item.OnTryPurchase();
    }

    public void AfterPurchase()
    {
        // Removes every child of moveBase before the list is requested again.
        for (int i = 0; i < moveBase.childCount; i++)
        {
            Destroy(moveBase.GetChild(i).gameObject);
        }

        StartCoroutine("LoadSpecialLevels");
    }
}
