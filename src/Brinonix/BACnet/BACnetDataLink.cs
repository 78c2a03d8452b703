/*
 * Abstract transport that sends a PDU to a numeric address and collects unconfirmed requests of
 * one service within a timeout.
 */
using System;
using System.Collections.Generic;

namespace Brinonix.BACnet
{
    public abstract class BACnetDataLink
    {
        public abstract void Send(BACnetPDU PDU, UInt32 DestAddress);

        public abstract List<BACnetUnconfirmedRequest> Wait(BACnetPDU.UnconfirmedService Type, TimeSpan Timeout);
    }
}
