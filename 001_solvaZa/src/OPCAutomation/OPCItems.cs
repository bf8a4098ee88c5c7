/*
 * Embedded COM interop view of an OPC Automation item collection. It can be enumerated from .NET
 * and hands out OPCItem objects found by specifier or added by ID.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace OPCAutomation
{
    [ComImport, Guid("28E68F98-8D75-11D1-8DC3-3C302A000000"), DefaultMember("Item"), TypeIdentifier]
    public interface OPCItems : IEnumerable
    {
        [DispId(1610743813)]
        bool DefaultIsActive
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743813)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743813)]
            [param: In]
            set;
        }

        /// <summary>
        /// Item carries DispId 0 and is the DefaultMember; its specifier is marshaled as a VARIANT,
        /// so the boxed argument type is what the COM side sees.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        OPCItem Item([In, MarshalAs(UnmanagedType.Struct)] object ItemSpecifier);
        /// <summary>
        /// AddItem sends the ID as a BSTR along with an int client handle and gets the OPCItem back
        /// as an interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743819)]
        [return: MarshalAs(UnmanagedType.Interface)]
        OPCItem AddItem([In, MarshalAs(UnmanagedType.BStr)] string ItemID, [In] int ClientHandle);
    }
}
