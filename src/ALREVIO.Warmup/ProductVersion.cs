/*
 * Holds the product version, fixed here at 1.0.0.0.
 */
using System;

namespace ALREVIO.Warmup
{
  public static class ProductVersion
  {
    public static Version Version = new Version(1, 0, 0, 0);
  }
}
