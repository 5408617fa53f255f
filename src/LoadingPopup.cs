/*
 * Keeps one static reference to the loading popup so other code can check, hide or close it
 * without a direct reference.
 */
using UnityEngine;

public class LoadingPopup : MonoBehaviour
{
    private static LoadingPopup shared = null;

    public static bool IsOpen()
    {
        // Unity's overloaded == makes a destroyed object equal null, so this turns false once the
        // popup is gone.
        return shared != null && shared.gameObject != null;
    }

    public static LoadingPopup GetInstance()
    {
        return shared;
    }

    void Awake()
    {
        shared = this;
    }

    void OnDestroy()
    {
        shared = null;
    }

    /// <summary>
    /// Hide switches off every mesh and sprite renderer below the popup but leaves the object
    /// alive, so IsOpen stays true afterward.
    /// </summary>
    public static void Hide()
    {
        MeshRenderer[] renderers = shared.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer r in renderers)
        {
            r.enabled = false;
        }

        SpriteRenderer[] spriteRenderers = shared.GetComponentsInChildren<SpriteRenderer>();

        foreach (SpriteRenderer r in spriteRenderers)
        {
            r.enabled = false;
        }
    }

    public static void ClosePopup()
    {
        if (IsOpen())
        {
            // Destroy is deferred to the end of the frame, so shared stays set until OnDestroy
            // clears it.
            Destroy(shared.gameObject);
        }
    }
}
