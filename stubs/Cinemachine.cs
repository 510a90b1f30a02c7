// Stand-in for Cinemachine 3 (Unity.Cinemachine): cameras with priority, a brain that picks the live one, follow + confiner.
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public struct PrioritySettings
    {
        public bool Enabled;
        public int Value;

        public static implicit operator int(PrioritySettings p) { return p.Enabled ? p.Value : 0; }
        public static implicit operator PrioritySettings(int value) { return new PrioritySettings { Enabled = true, Value = value }; }
    }

    [Serializable]
    public struct CameraTarget
    {
        public Transform TrackingTarget;
        public Transform LookAtTarget;
        public bool CustomLookAtTarget;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        static int activationCounter;

        public PrioritySettings Priority;
        public CameraTarget Target;

        // Order of the last activation; among equal priorities the most recently enabled camera wins.
        internal int activationStamp;

        public bool PreviousStateIsValid { get; set; }

        // Stand-in-only: number of OnTargetObjectWarped calls.
        public int warpCount;

        void OnEnable()
        {
            activationStamp = ++activationCounter;
            PreviousStateIsValid = false;
        }

        public void OnTargetObjectWarped(Transform target, Vector3 positionDelta)
        {
            warpCount++;
            if (target != null && target == Target.TrackingTarget)
                transform.position += positionDelta;
        }

        // Runs the camera's pipeline: position composer, then confiner.
        internal void UpdateCameraState()
        {
            var composer = GetComponent<CinemachinePositionComposer>();
            if (composer != null && composer.enabled && Target.TrackingTarget != null)
                transform.position = Target.TrackingTarget.position - transform.forward * composer.CameraDistance;
            var confiner = GetComponent<CinemachineConfiner3D>();
            if (confiner != null && confiner.enabled && confiner.BoundingVolume != null)
            {
                Bounds b = confiner.BoundingVolume.bounds;
                Vector3 p = transform.position;
                Vector3 min = b.min, max = b.max;
                transform.position = new Vector3(
                    Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
            }
            PreviousStateIsValid = true;
        }
    }

    public class CinemachinePositionComposer : MonoBehaviour
    {
        public float CameraDistance = 10f;
    }

    public class CinemachineConfiner3D : MonoBehaviour
    {
        public Collider BoundingVolume;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        // The enabled, active camera with the highest priority (ties: most recently enabled).
        public CinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineCamera best = null;
                foreach (var cam in Host.Live<CinemachineCamera>())
                {
                    if (!cam.isActiveAndEnabled) continue;
                    if (best == null || (int)cam.Priority > (int)best.Priority
                        || ((int)cam.Priority == (int)best.Priority && cam.activationStamp > best.activationStamp))
                        best = cam;
                }
                return best;
            }
        }

        // The brain moves its own camera to the live virtual camera after the scripts have moved the targets.
        void LateUpdate()
        {
            var cam = ActiveVirtualCamera;
            if (cam == null) return;
            cam.UpdateCameraState();
            transform.position = cam.transform.position;
            transform.rotation = cam.transform.rotation;
        }
    }
}
