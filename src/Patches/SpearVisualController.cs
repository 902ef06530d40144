/*
 * Stores two local poses for a spear model and switches between them: the pose captured when
 * Initialize runs, and that pose with the configured offsets added. Initialize must run before
 * SetFlipped, because until then both stored poses hold default values.
 */
using UnityEngine;

namespace VikingWeapons.Legacy.Patches
{
    public class SpearVisualController : MonoBehaviour
    {
        private Quaternion _nativeRotation;
        private Quaternion _flippedRotation;

        private Vector3 _nativePosition;
        private Vector3 _flippedPosition;

        private bool _isFlipped;

        public void Initialize(Vector3 rotEulerOffset, Vector3 posOffset)
        {
            _nativeRotation = transform.localRotation;
            // Right-multiplying applies the offset about the model's own local axes. For example,
            // (0,180,0) turns the model half around its own Y axis.
            _flippedRotation = _nativeRotation * Quaternion.Euler(rotEulerOffset);

            _nativePosition = transform.localPosition;
            _flippedPosition = _nativePosition + posOffset;

            // Initially apply the flipped model (for the idle state)
            SetFlipped(true);
        }

        /// <summary>Toggles between lateral model (flipped) and native technical model.</summary>
        public void SetFlipped(bool flipped)
        {
            _isFlipped = flipped;
            transform.localRotation = flipped ? _flippedRotation : _nativeRotation;
            transform.localPosition = flipped ? _flippedPosition : _nativePosition;
        }

        public bool IsFlipped => _isFlipped;
    }
}
