/*
 * Empty IDispatch COM interface with a fixed GUID; it declares no members.
 */
using System;
using System.Runtime.InteropServices;

namespace SupremaWrapper
{
    [Guid("6D025E53-8927-43F6-80A1-4F9C00FC59B8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IEventosSupremaWrapper
    {
    }
}
