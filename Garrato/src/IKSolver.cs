/*
 * Grounds a character's legs. Init caches the root and leg bones from the avatar and measures
 * segment lengths from the current pose, and it must run before SolveLegIK. Each SolveLegIK call
 * decides which feet are planted, raycasts for ground below each foot, moves the root bone toward
 * the height that puts a planted foot on the ground, and bends both legs toward their targets. The
 * smoothed root height is the only state kept between calls.
 */
using Garrato.Avatar;
using UnityEngine;

public class IKSolver
{
    private Transform rootBone;
    private Transform leftThigh;
    private Transform leftCalf;
    private Transform leftFoot;
    private Transform rightThigh;
    private Transform rightCalf;
    private Transform rightFoot;
    private float leftThighLength;
    private float rightThighLength;
    private float leftCalfLength;
    private float rightCalfLength;
    private float leftLegLength;
    private float rightLegLength;
    private float ankleHeightL;
    private float ankleHeightR;
    private float rootOffset;
    private float targetHeight;
    private float prevTargetHeight;
    private bool leftDown;
    private bool rightDown;

    CharacterAvatar avatar;
    
    float animationOffset = 0.01f;
    
    public void Init(CharacterAvatar avatar)
    {
        rootBone = avatar.FindBoneFromList("root");

        leftThigh = avatar.FindBoneFromList("upperleg.L");
        leftCalf = avatar.FindBoneFromList("lowerleg.L");
        leftFoot = avatar.FindBoneFromList("foot.L");

        rightThigh = avatar.FindBoneFromList("upperleg.R");
        rightCalf = avatar.FindBoneFromList("lowerleg.R");
        rightFoot = avatar.FindBoneFromList("foot.R");

        leftThighLength = Vector3.Distance(leftThigh.position, leftCalf.position);
        leftCalfLength = Vector3.Distance(leftCalf.position, leftFoot.position);
        leftLegLength = leftThighLength + leftCalfLength;
        rightThighLength = Vector3.Distance(rightThigh.position, rightCalf.position);
        rightCalfLength = Vector3.Distance(rightCalf.position, rightFoot.position);
        rightLegLength = rightThighLength + rightCalfLength;

        prevTargetHeight = rootBone.position.y;

        this.avatar = avatar;
    }

    public void SolveLegIK(bool enableIK)
    {
        if (enableIK)
        {
            rootOffset = rootBone.position.y - avatar.TryGetCharacter().transform.position.y;

            ankleHeightL = leftFoot.position.y - avatar.TryGetCharacter().transform.position.y;
            ankleHeightR = rightFoot.position.y - avatar.TryGetCharacter().transform.position.y;

            Vector3 targetL = leftFoot.position;
            Vector3 targetR = rightFoot.position;
            Vector3 prevTargetL = leftFoot.position;
            Vector3 prevTargetR = rightFoot.position;

            // Left height minus right height: -0.05 puts only the left foot down, +0.05 only the
            // right, and anything within ±0.01 puts both down.
            float targetDiffL = targetL.y - targetR.y;

            if (targetDiffL < -animationOffset)
            {
                leftDown = true;
                rightDown = false;
            }
            else if (targetDiffL > animationOffset)
            {
                leftDown = false;
                rightDown = true;
            }
            else
            {
                leftDown = true;
                rightDown = true;
            }

            RaycastHit hit;

            float range = 0;

            // Each ray starts a calf length above the foot. A lifted foot's ray reaches only down
            // to the character origin's height (calf + ankle), while a planted foot's ray reaches
            // a full leg length below the foot.
            if (!leftDown && rightDown)
                range = leftCalfLength + ankleHeightL;
            else
                range = leftCalfLength + leftLegLength;

            if (range > 0 && Physics.Raycast(leftFoot.position + new Vector3(0, leftCalfLength, 0), -Vector3.up,
                    out hit, range))
                if (hit.point.y + ankleHeightL < leftFoot.position.y)
                    targetL = hit.point + new Vector3(0, ankleHeightL, 0);


            if (leftDown && !rightDown)
                range = rightCalfLength + ankleHeightR;
            else
                range = rightCalfLength + rightLegLength;

            if (range > 0 && Physics.Raycast(rightFoot.position + new Vector3(0, rightCalfLength, 0), -Vector3.up,
                    out hit, range))
                if (hit.point.y + ankleHeightR < rightFoot.position.y)
                    targetR = hit.point + new Vector3(0, ankleHeightR, 0);

            // This is the root height that puts the planted foot's target at its ankle height;
            // with both feet planted, the lower target is used.
            if (leftDown && !rightDown)
                targetHeight = targetL.y - ankleHeightL + rootOffset;
            else if (!leftDown && rightDown)
                targetHeight = targetR.y - ankleHeightR + rootOffset;
            else if (targetL.y < targetR.y)
                targetHeight = targetL.y - ankleHeightL + rootOffset;
            else
                targetHeight = targetR.y - ankleHeightR + rootOffset;

            // At 60 fps t ≈ 0.13, so the root covers about 13% of the gap each frame.
            targetHeight = Mathf.Lerp(prevTargetHeight, targetHeight, Time.deltaTime * 8f);

            float offset = targetHeight - rootBone.position.y;

            rootBone.position = new Vector3(rootBone.position.x, targetHeight, rootBone.position.z);
            prevTargetHeight = rootBone.position.y;

            // A lifted foot whose ray changed nothing follows the root's move, so it keeps its
            // animated position relative to the body.
            if (!leftDown && rightDown && targetL == prevTargetL)
                targetL.y += offset;

            if (leftDown && !rightDown && targetR == prevTargetR)
                targetR.y += offset;

            IKSolve(leftThigh, leftCalf, leftFoot, targetL);
            IKSolve(rightThigh, rightCalf, rightFoot, targetR);
        }
        else
        {
            // Tracking the root while disabled keeps re-enabling from smoothing from a stale
            // height.
            prevTargetHeight = rootBone.position.y;
        }
    }

    /// <summary>
    /// Two-bone solve by the law of cosines. It compares the middle joint's current angle with the
    /// angle needed for the start-to-target distance, then turns the start bone by half the
    /// difference and the middle bone by minus the whole difference, both about their forward axes.
    /// For example, with segments of 0.5 each, the end at 0.9 and the target at 0.8, the angles are
    /// ≈128.3° and ≈106.3°, so the start turns ≈-11° and the middle ≈+22°.
    /// </summary>
    void IKSolve(Transform start, Transform mid, Transform end, Vector3 target)
    {
        float startToEnd = Vector3.Distance(start.position, end.position);
        float startToTarget = Vector3.Distance(start.position, target);
        float startToMid = Vector3.Distance(start.position, mid.position);
        float midToEnd = Vector3.Distance(mid.position, end.position);
        float startInnerAngle = Mathf.Acos((startToMid * startToMid + midToEnd * midToEnd - startToEnd * startToEnd) /
                                           (2f * startToMid * midToEnd)) * Mathf.Rad2Deg;

        // Keeps the target just inside full reach so the cosine stays within acos's domain.
        if (startToTarget > startToMid + midToEnd)
            startToTarget = startToMid + midToEnd - 0.01f;

        float angle = (
                          Mathf.Acos((startToMid * startToMid + midToEnd * midToEnd - startToTarget * startToTarget) /
                                     (2f * startToMid * midToEnd)) * Mathf.Rad2Deg - startInnerAngle
                      ) * 0.5f;

        // A NaN from acos, such as when the target is closer than the difference of the segment
        // lengths, leaves the bones unrotated.
        if (float.IsNaN(angle) == false)
        {
            start.RotateAround(start.position, start.forward, angle);
            mid.RotateAround(mid.position, mid.forward, -1f * angle * 2f);
        }
    }
}
