/*
 * Builds one static culling mask with layers 9 to 31 set and layers 0 to 8 clear.
 */
using UnityEngine;

namespace PeldaRia.AR {

 public static class ARCamera
 {
  static readonly int cullingMask;
  
  static ARCamera()
  {
   int mask = 0;
   
   for (int layer = 9; layer < 32; layer++)
   {
    mask += 1 << layer;
   }

   cullingMask = mask;
  }
  
  public static int CullingMask { get { return cullingMask; } }
 }
}
