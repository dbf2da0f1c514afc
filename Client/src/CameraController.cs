using UnityEngine;

/// <summary>
/// The main camera's rig: it follows a target from above, turns around it while the Left/Right
/// arrow keys are held and moves nearer or farther with the mouse wheel.
/// </summary>
public class CameraController : Singleton<CameraController>
{
    [SerializeField] private Vector3 offset = new Vector3(0, 8, -6);
    [SerializeField] private float followRate = 4;
    [SerializeField] private float degreesPerSecond = 90;
    [SerializeField] private float zoomStep = 0.1f;

    private GameObject followTarget;
    private Quaternion tilt;
    private float heading;
    private float zoom = 1;

    public float RotateRate { get; set; } = 1;
    public float ZoomRate { get; set; } = 1;

    /// <summary>
    /// The offset from the target, turned by the heading and scaled by the zoom.
    /// </summary>
    private Vector3 CurrentOffset => Quaternion.Euler(0, heading, 0) * offset * zoom;

    private void Awake() => tilt = transform.rotation;

    public void SetFollowTarget(GameObject target) => followTarget = target;

    public void SetPosition(Vector3 position) => transform.position = position + CurrentOffset;

    private void Update()
    {
        float turn = (Input.GetKey(KeyCode.LeftArrow) ? 1 : 0) - (Input.GetKey(KeyCode.RightArrow) ? 1 : 0);
        heading += turn * degreesPerSecond * RotateRate * Time.deltaTime;
        zoom = Mathf.Clamp(zoom - Input.mouseScrollDelta.y * zoomStep * ZoomRate, 0.25f, 4);
        transform.rotation = Quaternion.Euler(0, heading, 0) * tilt;
        if (followTarget)
            transform.position = Vector3.Lerp(transform.position, followTarget.transform.position + CurrentOffset, Mathf.Clamp(followRate * Time.deltaTime, 0, 1));
    }
}
