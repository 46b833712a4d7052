// Stand-in for the Ixtelin HID device list (a USB device enumeration): this machine has no
// Ixtelin devices, so the list is empty.
using System.Collections.Generic;

namespace Ixtelin.Emily.Common
{
    public class IxtelinHIDList
    {
        public IEnumerable<ushort> DistinctPIDs
        {
            get { return new ushort[0]; }
        }
    }
}
