/*
 * Declares the Extended MAPI entry points and COM interfaces needed to go from a logon to an
 * address book lookup. MAPIInitialize has to run before MAPILogonEx, which returns the session as
 * a raw pointer. That pointer must be wrapped as a COM object before OpenAddressBook can be called
 * through IMAPISession, and ResolveName is then called on the IAddrBook obtained the same way.
 * Every call returns an HRESULT as a plain int, so 0 means success and a negative value means
 * failure, and nothing here throws on its own.
 */
using System;
using System.Runtime.InteropServices;

namespace CyraVan
{
    /// <summary>
    /// Extended MAPI entries of mapi32.dll that resolve an Exchange sender to its SMTP address.
    /// </summary>
    internal static class MAPI
    {
        [DllImport("mapi32.dll")]
        public static extern int MAPIInitialize(IntPtr lpMapiInit);

        /// <summary>
        /// The session comes back as an untyped pointer, not as an IMAPISession, so the caller owns
        /// the wrapping and the release of that reference.
        /// </summary>
        [DllImport("mapi32.dll")]
        public static extern int MAPILogonEx(int ulUIParam, string lpszProfileName, string lpszPassword, int flFlags, out IntPtr lppSession);

        /// <summary>
        /// The decorated name is the stdcall export of a function taking 12 bytes of arguments: two
        /// pointers and a 32-bit tag on a 32-bit process.
        /// </summary>
        [DllImport("mapi32.dll", EntryPoint = "HrGetOneProp@12")]
        public static extern int HrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppProp);

        /// <summary>
        /// Property buffers returned by HrGetOneProp are allocated by MAPI and must be released
        /// here, not through Marshal's own free functions.
        /// </summary>
        [DllImport("mapi32.dll")]
        public static extern int MAPIFreeBuffer(IntPtr lpBuffer);
    }

    /// <summary>
    /// The MAPI session; only OpenAddressBook is called, the slots before it keep the vtable order.
    /// </summary>
    [ComImport, Guid("00020300-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMAPISession
    {
        /// <summary>
        /// Methods of an IUnknown-based interface are bound by slot position, so deleting or
        /// reordering any line here shifts every later call to a different native function.
        /// </summary>
        [PreserveSig] int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError);
        [PreserveSig] int GetMsgStoresTable(uint ulFlags, out IntPtr lppTable);
        [PreserveSig] int OpenMsgStore(uint ulUIParam, uint cbEntryID, IntPtr lpEntryID, IntPtr lpInterface, uint ulFlags, out IntPtr lppMDB);
        [PreserveSig] int OpenAddressBook(uint ulUIParam, IntPtr lpInterface, uint ulFlags, out IntPtr lppAdrBook);
    }

    /// <summary>
    /// The MAPI address book (IMAPIProp first, then IAddrBook up to ResolveName, in vtable order).
    /// </summary>
    [ComImport, Guid("00020309-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAddrBook
    {
        /// <summary>
        /// With PreserveSig, a failing HRESULT is returned to the caller instead of being raised as
        /// a COMException.
        /// </summary>
        [PreserveSig] int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError);
        [PreserveSig] int SaveChanges(uint ulFlags);
        [PreserveSig] int GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);
        [PreserveSig] int GetPropList(uint ulFlags, out IntPtr lppPropTagArray);
        [PreserveSig] int OpenProperty(uint ulPropTag, IntPtr lpiid, uint ulInterfaceOptions, uint ulFlags, out IntPtr lppUnk);
        [PreserveSig] int SetProps(uint cValues, IntPtr lpPropArray, out IntPtr lppProblems);
        [PreserveSig] int DeleteProps(IntPtr lpPropTagArray, out IntPtr lppProblems);
        [PreserveSig] int CopyTo(uint ciidExclude, IntPtr rgiidExclude, IntPtr lpExcludeProps, uint ulUIParam, IntPtr lpProgress, IntPtr lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
        [PreserveSig] int CopyProps(IntPtr lpIncludeProps, uint ulUIParam, IntPtr lpProgress, IntPtr lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
        [PreserveSig] int GetNamesFromIDs(ref IntPtr lppPropTags, IntPtr lpPropSetGuid, uint ulFlags, out uint lpcPropNames, out IntPtr lpppPropNames);
        [PreserveSig] int GetIDsFromNames(uint cPropNames, IntPtr lppPropNames, uint ulFlags, out IntPtr lppPropTags);
        /// <summary>
        /// The IAddrBook methods proper begin here; only their position counts until one of them is
        /// actually called.
        /// </summary>
        [PreserveSig] int OpenEntry(uint cbEntryID, IntPtr lpEntryID, IntPtr lpInterface, uint ulFlags, out uint lpulObjType, out IntPtr lppUnk);
        [PreserveSig] int CompareEntryIDs(uint cbEntryID1, IntPtr lpEntryID1, uint cbEntryID2, IntPtr lpEntryID2, uint ulFlags, out uint lpulResult);
        [PreserveSig] int Advise(uint cbEntryID, IntPtr lpEntryID, uint ulEventMask, IntPtr lpAdviseSink, out uint lpulConnection);
        [PreserveSig] int Unadvise(uint ulConnection);
        [PreserveSig] int CreateOneOff(string lpszName, string lpszAdrType, string lpszAddress, uint ulFlags, out uint lpcbEntryID, out IntPtr lppEntryID);
        [PreserveSig] int NewEntry(uint ulUIParam, uint ulFlags, uint cbEIDContainer, IntPtr lpEIDContainer, uint cbEIDNewEntryTpl, IntPtr lpEIDNewEntryTpl, out uint lpcbEIDNewEntry, out IntPtr lppEIDNewEntry);
        /// <summary>
        /// The address list is passed as a raw pointer, so the caller builds the ADRLIST in
        /// unmanaged memory and reads the resolved entries back from it.
        /// </summary>
        [PreserveSig] int ResolveName(uint ulUIParam, uint ulFlags, string lpszNewEntryTitle, IntPtr lpAdrList);
    }
}
