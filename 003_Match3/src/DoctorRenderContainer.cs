/*
 * Renders a doctor model into a render texture sized from the screen height and a configured
 * aspect ratio; the texture is created on Awake, given to the camera and destroyed with the
 * component. CreateDoctorModel empties the model holder, loads the named prefab from Resources
 * under "Doctors/", and, when a joint name is given and found, moves the camera in front of that
 * joint one frame later.
 */
using System.Collections;
using Archon.SwissArmyLib.Coroutines;
using UnityEngine;

public class DoctorRenderContainer : MonoBehaviour {
    [SerializeField, Range(0.1f, 1f)] private float percentOfScreenHeight = 1f;
    [SerializeField] private float aspectRatioHeight = 1f;
    [SerializeField] private float aspectRatioWidth = 1f;

    [SerializeField] private GameObject _model;
    [SerializeField] private Camera _camera;
    Transform _headJoint;

    [Header("Render Texture")]
    public RenderTexture renderTexture;

    public void Awake () {
        // Example: a 1080-pixel screen at 0.5 with a 3:4 width-to-height ratio gives height 540
        // and width 405; the last constructor argument is a 24-bit depth buffer.
        int height = (int) (Screen.height * this.percentOfScreenHeight);
        int width = (int) (height * (this.aspectRatioWidth / this.aspectRatioHeight));
        this.renderTexture = new RenderTexture(width, height, 24);
        this.renderTexture.Create();
        this._camera.targetTexture = this.renderTexture;
    }

    public void OnDestroy () {
        Destroy(this.renderTexture);
    }

    public void CreateDoctorModel(string doctorId, string optionalJnt = ""){
        if (this._model.transform.childCount > 0) {
            for (int i = this._model.transform.childCount - 1; i >= 0; i--) {
                // DestroyImmediate removes the children at once, so HasModel and the child count
                // already reflect the removal in the same frame.
                DestroyImmediate(this._model.transform.GetChild(i).gameObject);
            }
        }

        Object model = Resources.Load("Doctors/" + doctorId);
        // An unknown id leaves the holder empty.
        if (model != null) {
            GameObject modelObj = Instantiate(model, this._model.transform, false) as GameObject;
            if (optionalJnt != "") {
                Transform[] transforms = modelObj.GetComponentsInChildren<Transform>();
                foreach(Transform transform in transforms) {
                    if ( transform.name == optionalJnt ) {
                        _headJoint = transform;
                        break;
                    }
                }
                if ( _headJoint != null ) {
                    BetterCoroutines.Start(CameraToHead(this._camera, _headJoint, new Vector3(0,0,2)));
                }
            }
        }
    }

    IEnumerator CameraToHead(Camera cam, Transform camTrgt, Vector3 offset) {
        yield return null;
        _camera.transform.position = _headJoint.position + offset;
    }

    public void SetCameraSize(float size) {
        this._camera.orthographicSize = size;
    }

    public bool HasModel() {
        return this._model.transform.childCount > 0;
    }
}
