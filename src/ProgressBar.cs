/*
 * Stretches a sliced sprite's width between 30 and maxLength in proportion to progress, clamped to
 * 0–1; Start resets progress to 0.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    private float minLength;

    public tk2dSlicedSprite progressBar;
    public float progress = 0.5f;
    public float maxLength = 200f;

    void Start()
    {
        progress = 0;
        minLength = 30;
    }

    void Update()
    {
        // For example, progress 0.5 with maxLength 200 gives 30 + 170 × 0.5 = 115.
        float length = minLength + (maxLength - minLength) * Mathf.Clamp(progress, 0f, 1f);
        progressBar.dimensions = new Vector2(length, progressBar.dimensions.y);
    }
}
