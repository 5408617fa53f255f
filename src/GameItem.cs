/*
 * Drives one in-level shop entry that trades icecreams for a powerup. Start shows the price when
 * LevelSettings enables the ID for the current level, and otherwise greys the entry out.
 * OnTryPurchase spends icecreams, applies the effect chosen by ID, marks the entry purchased and
 * logs analytics, or opens the shop popup when the player cannot pay.
 */
using UnityEngine;
using TMPro;

public class GameItem : MonoBehaviour {
    public string ID;
    public GameObject sprite;
    public GameObject notAvailable;
    public GameObject button;
    public TextMeshPro priceLabel;
    public GameObject infoButton;
    public GameObject purchased;

    private int cost = 50;


    void Start () {
        bool enabled = false;
        if (LevelSettings.Ptr().GetValue(LevelManager.currentLevel, ID)) enabled = true;

        if (enabled) {
            // Price comes from the shared key ID plus "_COST", for example "XRAY_COST", and
            // defaults to 50; the full game overrides it to 1.
            cost = CloudPlayerPrefs.SharedPtr().GetInt(ID + "_COST", 50);
            if (LevelManager.IsFullGame())
                cost = 1;
            priceLabel.text = cost.ToString();
        } else {
            infoButton.SetActive(false);
            sprite.SetActive(false);
            button.SetActive(false);
            notAvailable.SetActive(true);
            // Half alpha on the entry's sliced sprite shows that it is unavailable.
            GetComponent<tk2dSlicedSprite>().color = new Color(1f,1f,1f,0.5f);
        }
        
    }

    void Update () {
	
	}

    public void OnTryPurchase() {
        // Taps are ignored while more than one popup is open.
        if (Popup.count <= 1) {
			int playerIcecreams = CloudPlayerPrefs.Ptr().GetInt("icecreams", CloudPlayerPrefs.DefaultIcecreams);
			if (playerIcecreams >= cost) {
				// For example, 120 icecreams and a cost of 50 store 70.
				playerIcecreams -= cost;
				CloudPlayerPrefs.Ptr().SetInt("icecreams", playerIcecreams);

				switch (ID) {
				case "GODMODE":
					Player.shared.ActivatePowerup(PowerupType.INVINCIBILITY);
					break;
				case "DOUBLEJUMP":
					Player.shared.ActivatePowerup(PowerupType.DOUBLEJUMP);
					break;
				case "XRAY":
                        HUDManager.shared.ActivatePowerupIndicator(PowerupType.XRAY);
                       GameObject foreground = GameObject.Find("foreground");
                     
                        Mesh mesh = foreground.GetComponent<MeshFilter>().mesh;
                        Color[] colors = mesh.colors;
                        // X-ray sets the alpha of every vertex color of the foreground mesh to
                        // 0.4; a mesh without vertex colors is left unchanged.
                        for (int i = 0;i< colors.GetLength(0);i++)
                        {
                            colors[i].a = 0.4f;
                        }
                        mesh.colors = colors;
                        foreground.GetComponent<MeshFilter>().mesh = mesh;
					break;
				}
				button.SetActive(false);
				purchased.SetActive(true);
				ParticleManager.Sparkle.SmallEffect(button.transform.position + new Vector3(0, 0, -4f));
				SoundManager.Ptr().CheckpointSound();
				GA.API.Design.NewEvent("InGameShop:" + ID, cost);
			} else {
				Instantiate(Resources.Load<GameObject>("Prefabs/Popups/ShopPopup"), new Vector3(0, 0, -30f), Quaternion.identity);
			}
		}
    }
}
