/*
 * Shared keys; PropertyBagKey names the farm property that holds the serialized warmup settings
 * JSON.
 */
using System;

namespace ALREVIO.Warmup
{
  internal static class Constants
  {
    internal static Guid CustomActionFeatureId = new Guid("2b2ed757-24ac-453b-b7fb-c514c0b05c64");
    internal static string PropertyBagKey = "RH.Warmup.Settings";
  }
}
