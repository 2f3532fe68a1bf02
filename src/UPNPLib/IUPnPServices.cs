namespace UPNPLib {
    
    /// <summary>
    /// The GUID and TypeIdentifier let this embedded interop type stand in for the COM interface,
    /// so the GUID and member order must stay as the type library defines them.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("Item")]
    [System.Runtime.InteropServices.Guid("3F8C8E9E-9A7A-4DC8-BC41-FF31FA374956")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IUPnPServices : System.Collections.IEnumerable {
        
        /// <summary>
        /// The total number of services that are exposed by the device, including the device's
        /// embedded devices' services.
        /// </summary>
        int Count {
            // This dispatch ID must match the one in the UPnP type library, or late-bound reads of
            // Count will fail.
            [System.Runtime.InteropServices.DispId(1610745809)]
            get;
        }
        
        /// <summary>
        /// Returns a standard IEnumerator for iterating through the services on a UPnP device.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();
    }
}
