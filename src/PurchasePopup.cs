/*
 * Shop popup that fills its scroll list with item prefabs on Awake. The LikeUs item appears only
 * if not yet liked and FullGame only if the full game is not owned. Awake also registers the
 * instance in the static shared field, which the static ClosePopup and IsOpen use so other code
 * can close an open shop. OnDestroy clears shared again. Closing goes through the Popup component
 * when there is one; otherwise the object is destroyed.
 */
using UnityEngine;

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
        // shared.gameObject != null uses Unity's null check, which treats a destroyed object as
        // null.
        return shared != null && shared.gameObject != null;
    }

    public void Awake()
    {
        Initializer.InitUnibill(null);

        // The newest instance replaces any earlier one as the target of ClosePopup.
        shared = this;

        int icecreams = CloudPlayerPrefs.Ptr().GetInt("icecreams", CloudPlayerPrefs.DefaultIcecreams);
        icecreamNote.SetActive(false);

        if(CloudPlayerPrefs.Ptr().GetInt("facebookLiked",0)==0)
        {
            GameObject likeUsItem = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/LikeUs"));
            likeUsItem.transform.parent = scrollRoot;
            // Every item gets the same local position; this code sets no spacing between them.
            likeUsItem.transform.localPosition = new Vector3(0, 0, -2.0f);
        }

        GameObject videoItem = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Video"));
        videoItem.transform.parent = scrollRoot;
        videoItem.transform.localPosition = new Vector3(0, 0, -2.0f);

        GameObject surveyItem = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Survey"));
        surveyItem.transform.parent = scrollRoot;
        surveyItem.transform.localPosition = new Vector3(0, 0, -2.0f);

        GameObject icecreamsItem = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Icecreams"));
        icecreamsItem.transform.parent = scrollRoot;
        icecreamsItem.transform.localPosition = new Vector3(0, 0, -2.0f);

        if (!LevelManager.IsFullGame())
        {
            GameObject fullGameItem = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/FullGame"));
            fullGameItem.transform.parent = scrollRoot;
            fullGameItem.transform.localPosition = new Vector3(0, 0, -2.0f);
        }

        GameObject donateItem = Instantiate(Resources.Load<GameObject>("Prefabs/ShopItems/Donate"));
        donateItem.transform.parent = scrollRoot;
        donateItem.transform.localPosition = new Vector3(0, 0, -2.0f);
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
        Popup popup = GetComponent<Popup>();
        if (popup != null)
        {
            // With a Popup component the close goes through it; otherwise the object is destroyed
            // directly.
            popup.ForceClose();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
