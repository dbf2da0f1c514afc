using UnityEngine;

/// <summary>
/// The main camera's rig: it follows a target from above at a fixed offset.
/// </summary>
public class CameraController : Singleton<CameraController>
{
    [SerializeField] private Vector3 offset = new Vector3(0, 8, -6);
    [SerializeField] private float followRate = 4;

    private GameObject followTarget;

    public float RotateRate { get; set; } = 1;
    public float ZoomRate { get; set; } = 1;

    public void SetFollowTarget(GameObject target) => followTarget = target;

    public void SetPosition(Vector3 position) => transform.position = position + offset;

    private void Update()
    {
        if (followTarget)
            transform.position = Vector3.Lerp(transform.position, followTarget.transform.position + offset, Mathf.Clamp(followRate * Time.deltaTime, 0, 1));
    }
}
