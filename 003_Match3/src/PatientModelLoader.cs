using UnityEngine;

/// <summary>
/// Puts the patient's 3D model, Resources/Patients/&lt;id&gt;, under the model root in place of the
/// one shown before, and hands back the model's Animator.
/// </summary>
public class PatientModelLoader : MonoBehaviour
{
    /// <summary>
    /// Where the model goes; this object when unset.
    /// </summary>
    [SerializeField]
    private Transform _modelRoot;

    private GameObject _model;
    private string _patientId;

    public void LoadPatientModel(string patientId, out Animator animator)
    {
        // The same patient keeps the model already shown.
        if (_model == null || _patientId != patientId)
        {
            if (_model != null)
            {
                Destroy(_model);
            }

            Transform root = _modelRoot != null ? _modelRoot : transform;
            GameObject prefab = Resources.Load<GameObject>("Patients/" + patientId);
            if (prefab != null)
            {
                _model = Instantiate(prefab, root, false);
            }
            else
            {
                // Without its art the match still runs, on an empty model that takes the triggers.
                Debug.LogErrorFormat("Patient model not found: Patients/{0}", patientId);
                _model = new GameObject(patientId);
                _model.transform.SetParent(root, false);
                _model.AddComponent<Animator>();
            }
            _patientId = patientId;
        }

        animator = _model.GetComponentInChildren<Animator>(true);
    }
}
