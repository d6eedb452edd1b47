/*
 * Sequential struct: 32-bit tag, 32-bit pad, then 64-bit value.
 */
using System.Runtime.InteropServices;

namespace CyraVan
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SPropValue
    {
        public uint ulPropTag;
        public uint dwAlignPad;
        public long Value;
    }
}
