/*
 * Each frame, after the base update, maps the video frame to a camera distance and gathers lane
 * objects from 50 behind to 200 ahead of it. Overlapping objects are pushed into higher lanes.
 * Then the lane width is shrunk to fit and each object's camera lane offset is set. While
 * firstDetection is true, lanes jump straight to their targets instead of easing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaRia.AR
{
 public abstract class ARLaneObjectsController : ARObjectsController
 {
  private const float DefaultLaneWidth = 0.7f;
  private const float DefaultLaneCount = 6.0f;
  
  protected bool firstDetection = true;

  protected override void Update()
  {
   base.Update();
        
   if (Route == null || videoSync == null) return;

   // The route's frame offset is subtracted so the player frame matches the route's frame
   // numbering.
   float cameraDistance = videoSync.GetDistanceForVideoFrame(videoPlayer.CurrentFrame - Route.VideoFrameOffset);
   DetectRidersCollisions(cameraDistance);
  }

  private void DetectRidersCollisions(float cameraDistance)
  {
   List<ARLaneObject> laneObjects = new List<ARLaneObject>(
                arObjects.Where(x=>x as ARLaneObject != null && x.Distance > (cameraDistance-50) && x.Distance < (cameraDistance+200) ).Select(x => (ARLaneObject)x).ToArray()
            );

   // Sorting by lane, then by descending distance, lets each object be checked only against
   // earlier entries: those in lower lanes, or further ahead in the same lane.
   laneObjects.Sort((r1, r2) => {
    var val = r1.Lane.CompareTo(r2.Lane);
    if (val == 0)
    {
     val = r2.Distance.CompareTo(r1.Distance);
    }
    return val;
   });
        
   float maxLane = 0;
            
   for (int i = 0; i < laneObjects.Count; i++)
   {
    ARLaneObject obj = laneObjects[i];
    float target = 0;

    for (int j = i - 1; j >= 0; j--)
    {
     ARLaneObject other = laneObjects[j];
     float collisionParam = GetCollisionParameter(obj, other);

     if (collisionParam > 0)
     {
      // The target is the highest lane that clears every earlier overlapping object. For example,
      // a neighbour in lane 0 with parameter 0.6 gives a target of 0.6.
      target = Mathf.Max(other.Lane + collisionParam, target);
     }
    }

    // Caps the lane-change rate at the lane gap, with a floor of 1.
    float range = Math.Max(1, Math.Abs(target - obj.Lane));
    
    if (firstDetection)
    {
     obj.Lane = target;
    }
    else
    {
     // The rate grows by 5 per second toward the target, or decays to zero once the object is on
     // it.
     if (target > obj.Lane)
     {
      obj.LaneChangeVector = Mathf.Clamp(obj.LaneChangeVector + Time.deltaTime * 5, -range, range);
     }
     else if (target < obj.Lane)
     {
      obj.LaneChangeVector = Mathf.Clamp(obj.LaneChangeVector - Time.deltaTime * 5, -range, range);
     }
     else if (obj.LaneChangeVector > 0)
     {
      obj.LaneChangeVector = Mathf.Clamp(obj.LaneChangeVector - Time.deltaTime * 5, 0, range);
     }
     else if (obj.LaneChangeVector < 0)
     {
      obj.LaneChangeVector = Mathf.Clamp(obj.LaneChangeVector + Time.deltaTime * 5, -range, 0);
     }

     // Clamping between the current lane and the target stops the lane from overshooting.
     obj.Lane = Mathf.Clamp(obj.Lane + obj.LaneChangeVector * Time.deltaTime, Math.Min(obj.Lane, target), Math.Max(obj.Lane, target));
    }

    maxLane = Mathf.Max(obj.Lane, maxLane);
   }

   float width = DefaultLaneWidth;
   
   // Width shrinks only once the highest lane passes 5. For example, a max lane of 10 gives 0.7 ×
   // 0.5 = 0.35.
   if (maxLane != 0)
   {
    width *= Mathf.Min(5 / maxLane, 1);
   }
            
   for (int i = 0; i < laneObjects.Count; i++)
   {
    laneObjects[i].LaneWidth = width;
   }
   
   for (int i = 0; i < laneObjects.Count; i++)
   {
    ARLaneObject obj = laneObjects[i];

    // Objects behind the camera get camera lane 2. Ahead, it falls linearly to 0 at 4 units, so a
    // diff of 1 gives 2/4 × 3 = 1.5.
    if (!obj.FixedCameraLane)
    {
     float diff = obj.Distance - cameraDistance;
     float minLane = 2;
     
     if (diff < 0)
     {
      obj.LaneCamera = minLane;
     }
     else
     {
      float factor = 4;
      obj.LaneCamera = Math.Max(minLane / factor * (factor - diff), 0);
     }
    }
   }
  }

  /// <summary>
  /// Returns 0 when objects are more than 30 apart. Otherwise it returns 1 − (gap − 1)/(1.5 × speed
  /// difference clamped to 2..20), floored at 0. For example, gap 2 with equal speeds gives 1 − 1/3
  /// ≈ 0.67, and gap 4 gives 0.
  /// </summary>
  public float GetCollisionParameter(ARLaneObject source, ARLaneObject other)
  {
   float distanceDiff = Mathf.Abs(source.Distance - other.Distance);
   
   if (distanceDiff > 30)
   {
    return 0;
   }

   distanceDiff = Mathf.Max(distanceDiff - 1, 0);
   float speedDiff = Mathf.Abs(source.Speed - other.Speed);
   speedDiff = Mathf.Clamp(speedDiff, 2, 20);
   return 1 - Mathf.Min(distanceDiff / (1.5f * speedDiff), 1);
  }
 }
}
