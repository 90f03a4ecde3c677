using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps the material of UI graphics for an override material (its shader desaturates, turns
/// black and white, ...) and puts their own materials back.
/// </summary>
public class OverrideShader : MonoBehaviour
{
    [SerializeField]
    private Material _overrideMaterial;

    /// <summary>
    /// The graphics to override; when none are set, the graphics on this object and its children.
    /// </summary>
    [SerializeField]
    private Graphic[] _graphics;

    private Material[] _originalMaterials;
    private bool _applied;

    public void ApplyOverride(bool apply)
    {
        if (apply == _applied)
        {
            return;
        }

        Graphic[] graphics = GetGraphics();
        if (apply)
        {
            _originalMaterials = new Material[graphics.Length];
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] != null)
                {
                    _originalMaterials[i] = graphics[i].material;
                    graphics[i].material = _overrideMaterial;
                }
            }
        }
        else
        {
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] != null)
                {
                    graphics[i].material = _originalMaterials[i];
                }
            }
            _originalMaterials = null;
        }
        _applied = apply;
    }

    private Graphic[] GetGraphics()
    {
        if (_graphics == null || _graphics.Length == 0)
        {
            _graphics = GetComponentsInChildren<Graphic>(true);
        }
        return _graphics;
    }
}
