/*
 * Scrolls a water material's waves each frame by computing WaveSpeed times Time.time/20 times
 * _WaveScale and writing it to _WaveOffset.
 */
using UnityEngine;

public class WaterSample : MonoBehaviour
{
    private Renderer r = null;
    private Material mat = null;

	void Start ()
	{
        r = GetComponent<Renderer>();
        if (r)
        {
            // sharedMaterial is the shared asset, so every renderer using it sees the offset.
            mat = r.sharedMaterial;
        }
    }
	
	void Update () {
        if (!r)
        {
            return;
        }

        if (!mat)
        {
            return;
        }

        Vector4 speed = mat.GetVector("WaveSpeed");
        float scale = mat.GetFloat("_WaveScale");
        float t = Time.time / 20;

        Vector4 offset = speed * (t * scale);
        // Each component wraps into [0,1); for example, 2.3 becomes 0.3.
        Vector4 adjustOffset = new Vector4(Mathf.Repeat(offset.x, 1), Mathf.Repeat(offset.y, 1), Mathf.Repeat(offset.z, 1), Mathf.Repeat(offset.w, 1));
        mat.SetVector("_WaveOffset", adjustOffset);
    }
}
