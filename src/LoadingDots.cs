/*
 * Adds an animated row of dots after a localized label, one more dot each interval, wrapping back
 * to one after maxDots.
 */
using UnityEngine;
using TMPro;

public class LoadingDots : MonoBehaviour
{
    public string localizationKey;
    public TextMeshPro text;

	private int dots = 0;

	/// <summary>
	/// Keeps the time since the last step; with interval 1 and maxDots 3 the text shows no dots at
	/// first, then one, two, three, then one again each second.
	/// </summary>
	private float timer = 0;
    public float interval = 1;
    public int maxDots = 3;

    void Start()
    {
		UpdateText();
    }

    void Update()
    {
		timer += Time.deltaTime;
		if(timer >= interval)
		{
			// Subtracting the interval, instead of setting the timer to zero, keeps the leftover
			// time so the steps do not drift on slow frames.
			timer -= interval;
			
			if(dots < maxDots)
			{
				dots += 1;
			}
			else
			{
				dots = 1;	
			}
			
			UpdateText();
		}
    }


    private void UpdateText()
    {
        if (text == null)
        {
            return;
        }

        string str = GetLocalization();
        
		for (int i = 0; i < dots; ++i)
		{
			str += ".";
		}

        text.text = str;
    }

    private string GetLocalization()
    {
        string locText = string.Empty;

        if (!string.IsNullOrEmpty(localizationKey))
        {
            locText = Localization.GetLocalizedString(localizationKey);
        }

        // Removes any "..." already in the localized text so only the animated dots show. An empty
        // key leaves just the dots.
        locText = locText.Replace("...", string.Empty);

        return locText;
    }
}
