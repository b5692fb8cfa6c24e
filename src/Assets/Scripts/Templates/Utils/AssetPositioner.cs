/*
 * Each frame, moves this object to the target's world position, leaving its rotation and scale
 * alone.
 */
using UnityEngine;
 
namespace Assets.Scripts.Templates.Utils
{
    public class AssetPositioner : MonoBehaviour 
    {
        public Transform TrackingTarget;
     
        private void Update()
        {
          transform.position = TrackingTarget.position;
        }
    }
}
