/*
 * Scrolls the main texture of a renderer at a constant rate. When no renderer is assigned, it
 * falls back to the one on this object's LineRenderer.
 */
using UnityEngine;

public class BGOffsetter : MonoBehaviour
{
    [SerializeField]
    Vector2 dir = Vector2.zero;

    [SerializeField]
	private Renderer rend;

	void Start()
	{
        if( rend == null )
        {
            var lineRen = GetComponent<LineRenderer>();

            if( lineRen != null )
            {
                rend = lineRen.GetComponent<Renderer>();
            }
        }
    }

	void Update()
	{
		var offset = rend.material.GetTextureOffset( "_MainTex" );
		// Scaling by deltaTime makes dir a rate per second: dir (0.5, 0) moves the offset 0.5
		// units each second at any frame rate.
		offset += new Vector2( dir.x * Time.deltaTime, dir.y * Time.deltaTime );
		rend.material.SetTextureOffset( "_MainTex", offset );
	}
}
