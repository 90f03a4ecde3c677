/*
 * Animates a pointer by swapping between two GUI atlas sprites every timeToSwap seconds. The
 * sprites go on either a SpriteRenderer or a UI Image, as chosen by spriteRendererObj.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FingerPointer : MonoBehaviour
{
    [SerializeField]
    private bool spriteRendererObj;
    Sprite state1;
    Sprite state2;
    Image img;
    SpriteRenderer fingerRenderer;
    [SerializeField] float timeToSwap = 2f;

    float stateTime;

    // Start is called before the first frame update
    void Start()
    {
        stateTime = 0;
        state1 = SpriteAtlasManagerBehaviour.GetSprite("ui_dia_pointer1", SpriteAtlasManagerBehaviour.AtlasType.GUI);
        state2 = SpriteAtlasManagerBehaviour.GetSprite("ui_dia_pointer2", SpriteAtlasManagerBehaviour.AtlasType.GUI);
        if (spriteRendererObj)
            fingerRenderer = GetComponent<SpriteRenderer>();
        else
            img = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        stateTime += Time.deltaTime;
        if (stateTime > timeToSwap)
        {
            if (spriteRendererObj)
            {
                // Any sprite other than state1, including the first assigned one, switches to
                // state1.
                fingerRenderer.sprite = (fingerRenderer.sprite == state1) ? state2 : state1;
            }
            else
            {
                img.sprite = (img.sprite == state1) ? state2 : state1;
            }
            // The timer resets to zero instead of subtracting the overshoot, so each swap interval
            // runs slightly past timeToSwap.
            stateTime = 0;
        }
    }
}
