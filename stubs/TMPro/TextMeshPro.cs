// Stand-in for the TextMesh Pro plug-in: a text label component.
using UnityEngine;

namespace TMPro
{
	public class TextMeshPro : MonoBehaviour
	{
		public string text = "";
	}
}
