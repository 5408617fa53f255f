using UnityEngine;

/// <summary>
/// Shop popup that builds its item list on open. Only one instance is tracked, through shared.
/// </summary>
public class PurchasePopup : MonoBehaviour
{
    public Transform scrollRoot;
    public GameObject icecreamNote;    

    private static PurchasePopup shared = null;

    public static void ClosePopup()
    {
        if (IsOpen())
        {
            shared.OnCloseShop();
        }
    }

    public static bool IsOpen()
    {
        // The gameObject check also catches an instance Unity has already destroyed.
        return shared != null && shared.gameObject != null;
    }

    public void Awake()
    {
        // Unibill is initialised before the items are created, since they may query purchase data.
        Initializer.InitUnibill(null);

        shared = this;

        int icecreams = CloudPlayerPrefs.Ptr().GetInt("icecreams", 500);
        icecreamNote.SetActive(false);

        // The like offer appears only until the like is recorded.
        if(CloudPlayerPrefs.Ptr().GetInt("facebookLiked",0)==0)
        {
            GameObject g1 = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/LikeUs")) as GameObject;
            g1.transform.parent = scrollRoot;
            // All items share one position, so the scroll root is expected to lay them out.
            g1.transform.localPosition = new Vector3(0, 0, -2.0f);
        }

        GameObject g = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Video")) as GameObject;
        g.transform.parent = scrollRoot;
        g.transform.localPosition = new Vector3(0, 0, -2.0f);

        GameObject g2 = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Survey")) as GameObject;
        g2.transform.parent = scrollRoot;
        g2.transform.localPosition = new Vector3(0, 0, -2.0f);

        GameObject l1 = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Icecreams")) as GameObject;
        l1.transform.parent = scrollRoot;
        l1.transform.localPosition = new Vector3(0, 0, -2.0f);

        // The full-game offer is hidden once the full game is owned.
        if (!LevelManager.IsFullGame())
        {
            GameObject g3 = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/FullGame")) as GameObject;
            g3.transform.parent = scrollRoot;
            g3.transform.localPosition = new Vector3(0, 0, -2.0f);
        }

        GameObject g7 = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Donate")) as GameObject;
        g7.transform.parent = scrollRoot;
        g7.transform.localPosition = new Vector3(0, 0, -2.0f);
    }

    public void RestorePurchases()
    {
        Unibiller.restoreTransactions();
    }

    private void OnDestroy()
    {
        shared = null;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void OnCloseShop()
    {
        // Closing goes through Popup when one is present, so its close handling runs. Otherwise
        // the object is destroyed directly.
        Popup popup = GetComponent<Popup>();
        if (popup != null)
        {
            popup.ForceClose();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
