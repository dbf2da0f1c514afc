/*
 * Lets a UI element be dragged with the pointer and, on release, snaps it onto the nearest
 * overlapping "slot" element under the parent's "slots" child, or returns it to where the drag
 * began. Pointer down records the start positions and captures the pointer. Moves offset the
 * transform by the pointer delta, report the position, and push the element back inside the panel
 * a frame later. Pointer up releases capture, and the capture-out event that follows does the
 * snapping. The enabled flag ties these handlers to a drag that began on this target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class DragAndDropManipulator : 
PointerManipulator
{
    /// <summary>
    /// The target's parent at construction time, so the target must already have one. Both the slot
    /// lookup and the root-space conversion use it.
    /// </summary>
    private readonly VisualElement root;
    private Vector2 targetStartPosition;
    private Vector3 pointerStartPosition;
    private bool enabled;

    /// <summary>
    /// Raised on each drag move with the transform position, which is not yet clamped to the panel
    /// at that moment.
    /// </summary>
    public System.Action<Vector2> PositionChanged;

    public DragAndDropManipulator(VisualElement target)
    {
        this.target = target;
        root = target.parent;
    }

    protected override void RegisterCallbacksOnTarget()
    {
        target.RegisterCallback<PointerDownEvent>(PointerDownHandler);
        target.RegisterCallback<PointerMoveEvent>(PointerMoveHandler);
        target.RegisterCallback<PointerUpEvent>(PointerUpHandler);
        target.RegisterCallback<PointerCaptureOutEvent>(PointerCaptureOutHandler);
    }
    protected override void UnregisterCallbacksFromTarget()
    {
        target.UnregisterCallback<PointerDownEvent>(PointerDownHandler);
        target.UnregisterCallback<PointerMoveEvent>(PointerMoveHandler);
        target.UnregisterCallback<PointerUpEvent>(PointerUpHandler);
        target.UnregisterCallback<PointerCaptureOutEvent>(PointerCaptureOutHandler);
    }

    private void PointerDownHandler(PointerDownEvent evt)
    {
        targetStartPosition = target.transform.position;
        pointerStartPosition = evt.position;
        target.CapturePointer(evt.pointerId);
        enabled = true;
    }
    private void PointerMoveHandler(PointerMoveEvent moveEvent)
    {
        if (!enabled || !target.HasPointerCapture(moveEvent.pointerId))
        {
            return;
        }

        // The offset is taken from the saved start rather than summed from per-event deltas. For
        // example, a start of (100,50) and a pointer moving from (10,10) to (40,30) gives
        // (130,70).
        Vector3 pointerDelta = moveEvent.position - pointerStartPosition;
        Vector2 newPosition = new Vector2
        (
            targetStartPosition.x + pointerDelta.x,
            targetStartPosition.y + pointerDelta.y
        );
        target.transform.position = newPosition;
        EnforceBoundaries();

        PositionChanged?.Invoke(target.transform.position);
    }
    public void EnforceBoundaries()
    {
        Singleton<Gui>.Instance.StartCoroutine(EnforceBoundariesAsync());
    }
    private async Awaitable EnforceBoundariesAsync()
    {
        // An entire frame is needed to wait for the new dimensions of the target to update
        await Awaitable.NextFrameAsync();

        Vector3 position = target.transform.position;

        // When the target sticks out past the panel's right edge it is moved left by the overhang;
        // otherwise the left edge is checked. For example, a right edge at 820 against a panel
        // edge at 800 shifts x by -20.
        if (target.worldBound.xMax > target.panel.visualTree.worldBound.xMax)
        {
            position.x += (target.panel.visualTree.worldBound.xMax - target.worldBound.xMax);
        }
        else if (target.worldBound.xMin < target.panel.visualTree.worldBound.xMin)
        {
            position.x += (target.panel.visualTree.worldBound.xMin - target.worldBound.xMin);
        }

        if (target.worldBound.yMax > target.panel.visualTree.worldBound.yMax)
        {
            position.y += (target.panel.visualTree.worldBound.yMax - target.worldBound.yMax);
        }
        else if (target.worldBound.yMin < target.panel.visualTree.worldBound.yMin)
        {
            position.y += (target.panel.visualTree.worldBound.yMin - target.worldBound.yMin);
        }

        target.transform.position = position;
    }

    private void PointerUpHandler(PointerUpEvent evt)
    {
        if (!enabled || !target.HasPointerCapture(evt.pointerId))
        {
            return;
        }

        target.ReleasePointer(evt.pointerId);
    }
    /// <summary>
    /// Capture is lost here both after PointerUpHandler releases it and when another element takes
    /// it, so the drop logic runs in this handler.
    /// </summary>
    private void PointerCaptureOutHandler(PointerCaptureOutEvent evt)
    {
        if (!enabled)
        {
            return;
        }

        enabled = false;

        VisualElement slots = root.Q<VisualElement>("slots");
        if (slots == null)
        {
            return;
        }

        UQueryBuilder<VisualElement> allSlots = slots.Query<VisualElement>(className: "slot");
        UQueryBuilder<VisualElement> overlappingSlots = allSlots.Where(OverlapsTarget);
        VisualElement closestSlot = FindClosestSlot(overlappingSlots);

        Vector3 slotPosition = Vector3.zero;

        if (closestSlot != null)
        {
            slotPosition = RootSpaceOfSlot(closestSlot);
            // The 5-unit offset places the target up and to the left of the slot's top-left
            // corner.
            slotPosition = new Vector2(slotPosition.x - 5, slotPosition.y - 5);
        }

        target.transform.position = closestSlot != null ? slotPosition : (Vector3)targetStartPosition;
    }

    private bool OverlapsTarget(VisualElement slot) => target.worldBound.Overlaps(slot.worldBound);
    private VisualElement FindClosestSlot(UQueryBuilder<VisualElement> slots)
    {
        // Compares the squared distance from each slot's top-left corner, in root space, to the
        // target's position. With no overlapping slots it returns null.
        List<VisualElement> slotsList = slots.ToList();
        float closestDistanceSqr = float.MaxValue;
        VisualElement closest = null;

        foreach (VisualElement slot in slotsList)
        {
            Vector3 directionToTarget = RootSpaceOfSlot(slot) - target.transform.position;
            float distanceSqrToTarget = directionToTarget.sqrMagnitude;

            if (distanceSqrToTarget < closestDistanceSqr)
            {
                closestDistanceSqr = distanceSqrToTarget;
                closest = slot;
            }
        }

        return closest;
    }
    private Vector3 RootSpaceOfSlot(VisualElement slot)
    {
        Vector2 worldPosition = slot.parent.LocalToWorld(slot.layout.position);
        return root.WorldToLocal(worldPosition);
    }
}
