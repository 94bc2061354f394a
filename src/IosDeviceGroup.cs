/*
 * Serializable group of iOS device generations sharing a resolution multiplier and quality level.
 */
using System;
using UnityEngine;
using UnityEngine.iOS;

[Serializable]
public struct IosDeviceGroup
{
   public DeviceGeneration[] devices;
   public float resolutionMultiplier;
   public int qualityLevel;
}
