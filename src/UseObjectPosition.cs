/*
 * Keeps this object at a fixed offset from objectToTrack. Start records the offset once, and
 * Update reapplies it every frame.
 */
using UnityEngine;

public class UseObjectPosition : MonoBehaviour
{
   public Transform objectToTrack;

   private Vector3 initialOffset;

   void Start ()
   {
      initialOffset = this.transform.position - objectToTrack.position;
   }

   void Update ()
   {
      this.transform.position = objectToTrack.position + initialOffset;
   }
}
