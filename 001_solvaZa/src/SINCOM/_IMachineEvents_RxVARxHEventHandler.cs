/*
 * Delegate type for a COM event carrying two ints and three BSTR strings. The TypeIdentifier scope
 * and name let it match the same delegate declared in another assembly.
 */
using System.Runtime.InteropServices;

namespace SINCOM
{
    [TypeIdentifier("03b415e0-4f2e-11d3-9dc3-00a0249b4877", "SINCOM._IMachineEvents_RxVARxHEventHandler")]
    public delegate void _IMachineEvents_RxVARxHEventHandler([In] int OrderNum, [In] int VarMode, [In, MarshalAs(UnmanagedType.BStr)] string VarSet, [In, MarshalAs(UnmanagedType.BStr)] string VarDescr, [In, MarshalAs(UnmanagedType.BStr)] string VarData);
}
