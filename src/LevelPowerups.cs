/*
 * Powerup helpers for a level: one fades the foreground and turns on the x-ray indicator, and the
 * others change the shared Player.
 */
using UnityEngine;

public class LevelPowerups : MonoBehaviour
{					
	public MeshRenderer foreground;
	
    void Start()
    {
        int level = VisibilityManager.Ptr.level.levelNumber;
    }	

    /// <summary>
    /// Starts from white and changes only alpha, so any tint on the material is replaced. Reading
    /// .material gives this renderer its own material copy, which keeps the fade from affecting
    /// other objects.
    /// </summary>
    void SetForegroundAlpha(float alpha)
    {
        Color c = Color.white;
        c.a = alpha;
        foreground.material.color = c;
		
		// Every fade call also turns on the XRAY indicator on the HUD, whatever the alpha value
		// is.
		HUDManager.shared.ActivatePowerupIndicator(PowerupType.XRAY);
    }

    void GiveExtraLife()
    {
        // Sets the cap to 4 before calling ResetLives.
        Player.shared.maxLives = 4;
        Player.shared.ResetLives();
    }

    void GiveDoubleJump()
    {            
        Player.shared.ActivatePowerup(PowerupType.DOUBLEJUMP);
    }

    void GiveInvincibility()
    {            
        Player.shared.ActivatePowerup(PowerupType.INVINCIBILITY);
    }
}
