/*
 * Picks the receive buffer from the major version number only: 1 gives V1_0 and 2 gives V2_0, so
 * 2.5 also uses V2_0. Any other major version throws ArgumentException.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Workers
{
  internal static class PWReceiveBufferFactory
  {
    internal static PWReceiveBuffer CreateReceiveBuffer(PWNetworkInterface pvNetworkInterface, PWSimpleVersion pvVersion)
    {
      if (pvVersion.Major == 1)
      {
        return new PWReceiveBufferV1_0(pvNetworkInterface);
      }
      if (pvVersion.Major == 2)
      {
        return new PWReceiveBufferV2_0(pvNetworkInterface);
      }
      throw new ArgumentException("Unkown version provided");
    }
  }
}
