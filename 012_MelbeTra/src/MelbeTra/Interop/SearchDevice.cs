/*
 * Wraps a native device-search object that is allocated with malloc and zero-filled.
 * GetDeviceCount runs the native search, and its result is the count callers pass to
 * GetDeviceList, which copies that many 200-byte native records into managed DEVICE_INFO objects.
 * SetDeviceInfo converts the fields to ANSI strings and hands them to the native setter. Dispose
 * and the finalizer both delete the native object and null the pointer.
 */
namespace MelbeTra.Interop;

using System;
using System.Runtime.InteropServices;

public class SearchDevice : IDisposable
{
    private unsafe CSearchDevice* m_Impl;

    public unsafe SearchDevice()
    {
        // Zero-filling the raw malloc block gives the native object a default state before any
        // native call sees it.
        CSearchDevice* ptr = (CSearchDevice*)Module1.malloc((uint)sizeof(CSearchDevice));
        *ptr = default(CSearchDevice);
        this.m_Impl = ptr;
    }

    ~SearchDevice()
    {
        this.Dispose(false);
    }

    private unsafe void DestroyImpl()
    {
        CSearchDevice* ptr = this.m_Impl;
        // Nulling the field after deletion makes a second Dispose or finalizer run skip the
        // delete.
        if (ptr != null)
        {
            Module1.DeleteSearchDevice(ptr, 1u);
            this.m_Impl = null;
        }
    }

    private unsafe void FinalizeImpl()
    {
        CSearchDevice* ptr = this.m_Impl;
        if (ptr != null)
        {
            Module1.DeleteSearchDevice(ptr, 1u);
            this.m_Impl = null;
        }
    }

    public unsafe int GetDeviceCount()
    {
        // The native search's return value is the device count that GetDeviceList expects.
        return Module1.CSearchDevice_SearchDevice(this.m_Impl);
    }

    public unsafe DEVICE_INFO[] GetDeviceList(int nDeviceCount)
    {
        // A zero or negative count returns an empty array without allocating native memory.
        if (nDeviceCount <= 0)
        {
            return new DEVICE_INFO[0];
        }

        _DEVICE_INFO* records = null;
        DEVICE_INFO[] devices = null;
        try
        {
            // Each record takes 200 bytes, so 3 devices need 600 bytes.
            records = (_DEVICE_INFO*)Module1.malloc((uint)(nDeviceCount * 200));
            int found = Module1.CSearchDevice_GetDeviceList(this.m_Impl, records, nDeviceCount);
            // The native call may fill fewer records than requested, and a non-positive result
            // means none.
            if (found <= 0)
            {
                return new DEVICE_INFO[0];
            }

            // The array holds the records the native call filled.
            devices = new DEVICE_INFO[found];
            for (int index = 0; index < found; index++)
            {
                // Record 2 starts at byte 2 × 200 = 400 of the buffer.
                byte* entry = (byte*)records + index * 200;
                devices[index] = new DEVICE_INFO();
                devices[index].chDNS = ReadAnsi(entry + 128);
                devices[index].chGateWay = ReadAnsi(entry + 96);
                devices[index].chIPAddress = ReadAnsi(entry);
                devices[index].chMAC = ReadAnsi(entry + 32);
                devices[index].chNetMask = ReadAnsi(entry + 64);
                devices[index].chPassword = ReadAnsi(entry + 176);
                devices[index].chUserName = ReadAnsi(entry + 160);
                // The ID and port are 32-bit integers in the last 8 bytes of the record, at
                // offsets 192 and 196.
                devices[index].nID = *(int*)(entry + 192);
                devices[index].nPortNumber = *(int*)(entry + 196);
            }
        }
        finally
        {
            // The buffer is freed on every exit, including the early empty return.
            Module1.free((void*)records);
        }

        return devices;
    }

    private static unsafe string ReadAnsi(byte* field)
    {
        // The length is counted up to the first zero byte, so each string ends there.
        uint length = Module1.strlen((sbyte*)field);
        return Marshal.PtrToStringAnsi((IntPtr)field, (int)length);
    }

    public unsafe int SetDeviceInfo(DEVICE_INFO info, string userId, string userPw)
    {
        IntPtr macHandle = Marshal.StringToHGlobalAnsi(info.chMAC);
        sbyte* macAnsi = (sbyte*)(void*)macHandle;
        IntPtr ipHandle = Marshal.StringToHGlobalAnsi(info.chIPAddress);
        sbyte* ipAnsi = (sbyte*)(void*)ipHandle;
        IntPtr netMaskHandle = Marshal.StringToHGlobalAnsi(info.chNetMask);
        sbyte* netMaskAnsi = (sbyte*)(void*)netMaskHandle;
        IntPtr gateWayHandle = Marshal.StringToHGlobalAnsi(info.chGateWay);
        sbyte* gateWayAnsi = (sbyte*)(void*)gateWayHandle;
        IntPtr dnsHandle = Marshal.StringToHGlobalAnsi(info.chDNS);
        sbyte* dnsAnsi = (sbyte*)(void*)dnsHandle;
        IntPtr userIdHandle = Marshal.StringToHGlobalAnsi(userId);
        sbyte* userIdAnsi = (sbyte*)(void*)userIdHandle;
        IntPtr userPwHandle = Marshal.StringToHGlobalAnsi(userPw);
        sbyte* userPwAnsi = (sbyte*)(void*)userPwHandle;
        return Module1.CSearchDevice_SetDeviceInfo(this.m_Impl, macAnsi, ipAnsi, netMaskAnsi, gateWayAnsi, dnsAnsi, userIdAnsi, userPwAnsi, info.nPortNumber);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.DestroyImpl();
        }
        else
        {
            this.FinalizeImpl();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        // The native object is already deleted, so the finalizer has nothing left to do.
        GC.SuppressFinalize(this);
    }
}
