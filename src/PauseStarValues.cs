using UnityEngine;
using TMPro;

public class PauseStarValues : MonoBehaviour
{
    public TextMeshPro star1label;
    public TextMeshPro star2label;
    public TextMeshPro star3label;

    // Use this for initialization
    void Start()
    {
        // Filled once on Start, so later changes to StarValues do not show.
        star1label.text = StarValues.star1.ToString();
        star2label.text = StarValues.star2.ToString();
        star3label.text = StarValues.star3.ToString();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
