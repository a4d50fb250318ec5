namespace onyx_dotnet_api
{
    /// <summary>
    /// Marks the reply and payload structs that BitFieldConverters marshals to and from bytes.
    /// </summary>
    internal interface IBitField
    {
    }
}
