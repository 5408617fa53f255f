/*
 * Builds a quad from four transforms and fades a black material on it to transparent after a
 * delay, then hides the renderer. Both timers use paused time, and each fade lasts 0.4 seconds.
 */
using UnityEngine;

public class IntroMesh : MonoBehaviour
{
    public Transform p1;
    public Transform p2;
    public Transform p3;
    public Transform p4;

    public Shader shader;
    private float delayTimer = 0;
    public float delay = 0;
    private bool fading = true;
    private float timer = 0;
    private float duration = 0.4f;

    Color startColor;
    Color endColor;

    Material mMaterial;

    // Use this for initialization
    void Start()
    {
	    MeshFilter filter = GetComponent<MeshFilter>();
		Mesh mesh = filter.sharedMesh;
		
		// A filter without a mesh gets a new one, so the vertex writes below have a target.
		if (mesh == null)
		{
			filter.mesh = new Mesh();
			mesh = filter.sharedMesh;
		}
		

	    mMaterial = new Material(shader);
	    mMaterial.color = Color.black;
		GetComponent<Renderer>().material = mMaterial;
			
			mesh.Clear();
			
	        mesh.vertices = new Vector3[4] { p1.localPosition, p2.localPosition, p3.localPosition, p4.localPosition };
	        // Two triangles share the first point, so p1 to p4 must run in order around the quad.
	        mesh.triangles = new int[] { 0,1,2, 0,2,3 };
			mesh.RecalculateBounds();
			mesh.Optimize();

	    // Uses the scale IntroScreen computes; before that Start runs, the static default of 0.5
	    // applies.
	    transform.localScale = new Vector3(IntroScreen.introScale,IntroScreen.introScale,IntroScreen.introScale);
	    startColor = Color.black;
	    endColor = new Color(0,0,0,0);
    }

    // Update is called once per frame
    void Update()
    {
	    if (fading)
	    {
		    this.delayTimer += DeltaTime.GetPausedTime();
			if (this.delayTimer >= delay)
			{
		    this.timer += DeltaTime.GetPausedTime();
		    // For example, 0.2 seconds into the fade p is 0.5; p can pass 1 on the final frame.
		    float p = this.timer / this.duration;
		    this.mMaterial.color = MyMath.ColorLerp(startColor, endColor, p);
		    if (p >= 1)
		    {
			    this.fading = false;
			    // The renderer is hidden only if the alpha really reached about zero.
			    if (GetComponent<Renderer>().material.color.a <= 0.01f)
			    {
				    GetComponent<Renderer>().enabled = false;
			    }
		    }
			}
	    }
    }
}
