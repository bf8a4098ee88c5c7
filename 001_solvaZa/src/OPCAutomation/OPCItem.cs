/*
 * Embedded COM interop view of an OPC Automation item. The Guid with TypeIdentifier lets the
 * runtime treat it as the same type as any interface carrying that Guid, and each call reaches the
 * native object through the DispId given. Strings cross as BSTR and values as VARIANT.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace OPCAutomation
{
    [ComImport, Guid("28E68F99-8D75-11D1-8DC3-3C302A000000"), TypeIdentifier, DefaultMember("Value")]
    public interface OPCItem
    {
        [DispId(1610743814)]
        string ItemID
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743814)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// DispId 0 together with DefaultMember("Value") makes Value the default property, so
        /// late-bound code that uses the item as a value reads this property.
        /// </summary>
        [DispId(0)]
        object Value
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [DispId(1610743822)]
        short CanonicalDataType
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743822)]
            get;
        }

        /// <summary>
        /// Read returns Value, Quality and TimeStamp as VARIANT out parameters marked Optional, so
        /// late-bound callers may omit them; Source crosses as a 16-bit integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743825)]
        void Read([In] short Source, [Optional, MarshalAs(UnmanagedType.Struct)] out object Value, [Optional, MarshalAs(UnmanagedType.Struct)] out object Quality, [Optional, MarshalAs(UnmanagedType.Struct)] out object TimeStamp);
        /// <summary>
        /// Write passes Value as a VARIANT, so the boxed .NET type decides which variant type the
        /// COM side receives.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743826)]
        void Write([In, MarshalAs(UnmanagedType.Struct)] object Value);
    }
}
